/*
 * Company status report holding ids and full entries for new, inactivated and reactivated
 * companies. Each group is kept as a separate id list and model list, and the class does not keep
 * the two in step.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class ReportsCompanyViewModel
    {
        public List<int> idsNewCompanies { get; set; }
        public List<int> idsInactivatedCompanies { get; set; }
        public List<int> idsReactivatedCompanies { get; set; }
        public List<ReportCompanyStatusViewModel> companiesNewCompanies { get; set; }
        public List<ReportCompanyStatusViewModel> companiesInactivatedCompanies { get; set; }
        public List<ReportCompanyStatusViewModel> companiesReactivatedCompanies { get; set; }
    }
}
