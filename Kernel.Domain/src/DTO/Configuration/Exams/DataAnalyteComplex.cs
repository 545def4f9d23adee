/*
 * An analyte with a formula and a dictionary from int keys to analyte strings.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class DataAnalyteComplex
    {
        public int id_analyte { get; set; }
        public string formula { get; set; }
        public IDictionary<int, string> list_analytes { get; set; }
    }
}
