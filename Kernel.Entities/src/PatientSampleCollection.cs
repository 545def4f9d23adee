/*
 * Holds one patient's sample collection. It keeps patient, sample, gender and external ids, the
 * name and surnames, a nim code and a global time window.
 */
namespace Kernel.Entities.Configuration
{
    public class PatientSampleCollection
    {
        public int id_patient_sample_collection { get; set; }
        public string? code_origin { get; set; }
        public DateTime date_register { get; set; }
        /// <summary>
        /// Nullable, so a collection can be saved before its end time is known. init_global_time is
        /// non-nullable and always holds a value.
        /// </summary>
        public DateTime? end_global_time { get; set; }
        public int id_external { get; set; }
        public int id_gender { get; set; }
        public int id_patient { get; set; }
        public int id_sample { get; set; }
        public int id_sample_consecutive { get; set; }
        public int id_sample_random { get; set; }
        public DateTime init_global_time { get; set; }
        public bool is_maquila { get; set; }
        public string? name { get; set; }
        public string? nim { get; set; }
        public string? observations_sample { get; set; }
        public string? surnames { get; set; }
    }
}
