/*
 * Holds one exam within a sample collection, matched by nim. It stores exam, section and
 * sample-type names, a sticker barcode, a status and timing.
 */
namespace Kernel.Entities.Configuration
{
    public class PatientSampleCollectionExam
    {
        public int id_patient_sample_collection_exam { get; set; }
        public string? abbrev { get; set; }
        public string? abbreviation { get; set; }
        /// <summary>
        /// Nullable, so an exam can be saved with init_time set and no end_time. minutes is stored
        /// as a string and is not computed here.
        /// </summary>
        public DateTime? end_time { get; set; }
        public int id_exam { get; set; }
        public int id_sample_type { get; set; }
        public DateTime init_time { get; set; }
        public string? minutes { get; set; }
        public string? name_exam { get; set; }
        public string? name_section { get; set; }
        public string? name_type_sample { get; set; }
        public string? nim { get; set; }
        public string? status { get; set; }
        public string? sticker_barcode { get; set; }
    }
}
