/*
 * Describes one exam inside ExamCapturePrint.individualExams, with its own analytes, imagenology
 * block, microbiology lists and layout flags. Its members largely overlap ExamCapturePrint, and it
 * adds id_exam and position_print.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class IndividualExam
    {
        public int id_exam { get; set; }
        public int? id_mic_detail_sample { get; set; }
        public string name { get; set; }
        public string method { get; set; }
        public string name_specimen { get; set; }
        public bool is_simple { get; set; }
        public bool enable_config_analyte { get; set; }
        public bool is_imagenology { get; set; }
        /// <summary>
        /// This is nullable, so an exam may have no print position; if it is sorted with LINQ
        /// OrderBy, null entries come before any number.
        /// </summary>
        public int? position_print { get; set; }
        public string release_user { get; set; }
        public bool print_new_page { get; set; }
        public List<AnalytePrint> analytes { get; set; }
        public List<ListIsolatedMicroorganism> ListIsolatedMicroorganims { get; set; }
        public List<ListMicAntibiogram> ListMicAntibiograms { get; set; }
        public List<ListGlobalReferenceValue> ListGlobalReferenceValues { get; set; }
        public ExamImagenology examImagenology { get; set; }
    }
}
