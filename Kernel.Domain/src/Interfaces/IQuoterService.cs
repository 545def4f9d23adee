/*
 * Declares quote operations: create for a user, edit, update, delete, PDF output, finding and
 * listing quotes, the tests of a quote for a work order, and a report over a date range.
 */
using Kernel.Domain.DTO.Configuration.Quoter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IQuoterService
    {
        Task<QuoterReturnId> Create(CreateViewModel model, int id_user);
        Task Delete(int id_quoter);
        /// <summary>
        /// Both ids are nullable and default to null, so either may be passed alone.
        /// </summary>
        Task DeleteQuoterTest(int? id_quoter_exam = null, int? id_quoter_profile = null);
        Task<List<ListQuoterViewModel>> List();
        Task<QuoterViewModel> EditQuoter(int id_quoter);
        Task Update(UpdateViewModel model);
        Task<string> CreatePdfQuoter(GetQuoterModel model);
        /// <summary>
        /// id_patient and id_company default to 0 when the caller leaves them out.
        /// </summary>
        Task<ListTestByWorkOrder> ListTestWorkOrder(string code_quoter, int id_branch, int id_commercial_line, int id_patient = 0, int id_company = 0);
        Task<List<ListQuoterViewModel>> FindQuoter(int id_branch, int id_commercial_line, string? code_or_name = null, string? date = null);
        Task<QuoterInformation> ReportQuoter(string? dateIni = null, string? dateEnd = null);
    }
}
