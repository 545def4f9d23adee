/*
 * An analyte type given by id and name.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class TypeAnalyteViewModel
    {
        public int id_type_analyte { get; set; }
        public string name { get; set; }
    }
}
