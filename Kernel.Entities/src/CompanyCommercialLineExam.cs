/*
 * Links a company commercial line id to a profile exam id.
 */
namespace Kernel.Entities.Configuration
{
    public class CompanyCommercialLineExam
    {
        public int id_company_commercial_line { get; set; }
        public int id_profile_exam { get; set; }
    }
}
