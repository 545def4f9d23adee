/*
 * Text value of an option offered for one analyte, identified by the analyte's id.
 */
namespace Kernel.Entities.Configuration
{
    public class AnalyteOption
    {
        public int id_analyte_option { get; set; }
        public int id_analyte { get; set; }
        public string? value { get; set; }
    }
}
