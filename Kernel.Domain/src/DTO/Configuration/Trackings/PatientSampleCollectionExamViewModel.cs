/*
 * One exam of a patient's sample collection: its ids, sticker barcode, section, exam and sample
 * type names with abbreviations, a text status, and timing data.
 */
using Kernel.Entities.Configuration;
using System;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class PatientSampleCollectionExamViewModel
    {
        #region PROPERTIES
        public int id_patient_sample_collection_exam { get; set; }
        public string nim { get; set; }
        public int id_sample_type { get; set; }
        public int id_exam { get; set; }
        public string sticker_barcode { get; set; }
        public string name_section { get; set; }
        public string name_exam { get; set; }
        public string abbreviation { get; set; }
        public string name_type_sample { get; set; }
        public string abbrev { get; set; }
        public string status { get; set; }
        public DateTime init_time { get; set; }
        /// <summary>
        /// end_time and minutes are nullable and may hold null, while init_time is a non-nullable
        /// DateTime that defaults to DateTime.MinValue when never set.
        /// </summary>
        public DateTime? end_time { get; set; }
        public int? minutes { get; set; }
        /// <summary>
        /// Typed with the Exam entity rather than a DTO, written with its namespace-qualified name.
        /// </summary>
        public Entities.Configuration.Exam Exam { get; set; }
        #endregion
    }
}
