/*
 * Groups one printable exam or profile: its names, the users who released and validated it, layout
 * flags, and the nested data it prints, namely analytes, an imagenology block and microbiology
 * lists. Many of these members repeat on IndividualExam, so a profile entry can carry its exams'
 * data one level down in individualExams.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ExamCapturePrint
    {
        public int? id_profile { get; set; }
        /// <summary>
        /// These two non-nullable ids read 0 when unset, while id_profile reads null.
        /// </summary>
        public int id_release_user { get; set; }
        public int id_valid_user { get; set; }
        public int? id_mic_detail_sample { get; set; }
        public string name { get; set; }
        public string name_specimen { get; set; }
        public string method { get; set; }
        public string research { get; set; }
        public bool isProfile { get; set; }
        public bool is_simple { get; set; }
        public bool is_imagenology { get; set; }
        public bool enable_config_analyte { get; set; }
        public string release_user { get; set; }
        public string valid_user { get; set; }
        public bool print_new_page { get; set; }
        public List<IndividualExam> individualExams { get; set; }    
        public List<AnalytePrint> listAnalytes { get; set; }
        public ExamImagenology examImagenology { get; set; }
        public List<ListIsolatedMicroorganism> ListIsolatedMicroorganims { get; set; }
        public List<ListGlobalReferenceValue> ListGlobalReferenceValues { get; set; }
        public List<ListMicAntibiogram> ListMicAntibiograms { get; set; }
    }
}
