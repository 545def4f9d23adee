/*
 * Declares agreement operations: reading and changing an agreement, its tests and credit category,
 * pricing an exam or profile under an agreement, listing agreements per company, building period
 * statements and pending-pay lists, and producing chart data. Every member returns a Task, so
 * callers await each one; those without a result type complete without handing data back.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IAgreementService
    {
        Task Update(UpdateViewModel model);
        Task<GetAgreementIdViewModel> GetInformationAgreementById(int id_agreement);
        Task<InformationAgreementViewModel> GetInformationAgreement(int id_agreement);
        Task UpdateCategoryLimitCreditAgreement(UpdateCategoryCreditAgreementViewModel model);
        /// <summary>
        /// GetInformationExam and GetInformationProfile take the same branch, commercial line and
        /// optional company and doctor ids, and both yield an ExamAgreementPriceViewModel; a caller
        /// that leaves id_company or id_doctor out passes null.
        /// </summary>
        Task<ExamAgreementPriceViewModel> GetInformationExam(int id_exam, int id_branch, int id_commercial_line, int? id_company = null, int? id_doctor = null);
        Task<ExamAgreementPriceViewModel> GetInformationProfile(int id_profile, int id_branch, int id_commercial_line, int? id_company = null, int? id_doctor = null);
        Task UpdateStatus(UpdateStatusViewModel model);
        Task DeleteTest(int id_agreement_test);
        Task DeleteTestRange(int id_agreement_test_range);
        Task<ValidateAgreement> GetInformationAgreementFromCompany(int id_company, int examProfile, string type);
        Task<List<CompaniesAgreements>> ListClientsAgreements();
        Task<CompanyAgreementViewModel> ListAgreementsFromCompany(int id_company);
        /// <summary>
        /// UpdateFromPeriod defaults isReportStatementClient to false and isReportCurrent to true;
        /// AgreementFind below takes the same values, all required, with isReportStatementClient
        /// before number_period, so positional arguments copied between the two must be reordered.
        /// </summary>
        Task<AgreementDetail> UpdateFromPeriod(int id_agreement, int number_period, bool isReportStatementClient = false, bool isReportCurrent = true);
        Task<List<AgreementPendingPay>> ListAgreementsPendingPay();
        Task<ChartExpiredWalletViewModel> GetExpiredWallet();
        Task<ChartMonthlySell> GetMonthlySales();
        Task<PieChartViewModel> GetPieExpiredClient();
        /// <summary>
        /// GetAllAgreementsByCompany and GetAllAgreementsCompany share one shape, an int company id
        /// in and a GetAllAgreementsCompany out, yet are separate members that an implementation
        /// supplies each.
        /// </summary>
        Task<GetAllAgreementsCompany> GetAllAgreementsByCompany(int id_company);
        Task<List<ReportAgreementStatus>> GetReportAgreementStatus(int id_company);
        /// <summary>
        /// Pages with a PaginationFilter rather than the IPaginationUtility other services take,
        /// and narrows by search text, branch and commercial line.
        /// </summary>
        Task<PageResult<ListAgreementTest>> ListAgreementTest(int id_agreement, string search, PaginationFilter pagination, int id_branch, int id_commercial_line);
        Task<GetAllAgreementsCompany> GetAllAgreementsCompany(int id_company);
        Task<ChartExpiredWalletViewModel> GetChartExpiredWallet(int IdAgreement);
        /// <summary>
        /// Same shape as ListAgreementsPendingPay: no arguments and a list of AgreementPendingPay.
        /// </summary>
        Task<List<AgreementPendingPay>> GetPagosPendientes();
        Task<AgreementDetail> AgreementFind(int id_agreement, bool isReportStatementClient, int number_period, bool isReportCurrent);
        Task<List<ReportSeriesAgreementStatus>> ReportAgreementStatus(int id_agreement);
    }
}
