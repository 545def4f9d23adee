/*
 * Catalog row for a report, storing its report text, description and link as strings.
 */
namespace Kernel.Entities.Configuration
{
    public class PbiReport
    {
        public int id_pbi_report { get; set; }
        public string? description { get; set; }
        public string? link { get; set; }
        public string? report { get; set; }
    }
}
