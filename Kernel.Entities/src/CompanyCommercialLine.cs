/*
 * Pairs one company with one commercial line under its own id.
 */
namespace Kernel.Entities.Configuration
{
    public class CompanyCommercialLine
    {
        public int id_company_commercial_line { get; set; }
        public int id_commercial_line { get; set; }
        public int id_company { get; set; }
    }
}
