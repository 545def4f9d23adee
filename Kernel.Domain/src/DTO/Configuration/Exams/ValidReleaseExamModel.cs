/*
 * Gathers the checks on an exam as flags: transports, production cost, default method, analytes
 * with their age and gender ranges, reference values, indications and projections. It also carries
 * imaging and analyte configuration flags and a list of reference analytics.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ValidReleaseExamModel
    {
        public bool exams_transports { get; set; }
        public bool production_cost { get; set; }
        public bool valid_method_default { get; set; }
        public bool valid_analyte { get; set; }
        public bool valid_analyte_age_gender_range { get; set; }
        public bool valid_reference_values { get; set; }
        public bool valid_indications { get; set; }
        public bool is_imagenology { get; set; }
        public bool enable_analyte_configuration { get; set; }
        public bool valid_number_projections { get; set; }
        public List<Kernel.Entities.Configuration.ReferenceAnalytic> numberAnalit { get; set; }
    }
}
