/*
 * Declares the report queries: price series of exams, profiles and external tests shaped as
 * ApexChartSerieViewModel lists, popular exam and profile charts over a date range, statement and
 * agreement outputs returned as strings, and invoice percentage and price sums for a company.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Reports;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IReportsService
    {
        Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetExamPricesChart(int IdExam, string from, string to);
        Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetProfilePricesChart(int idProfile, string from, string to);
        Task<ChartPopularExamsViewModel> GetPopularExamns(string since, string to);
        Task<ChartPopularExamsViewModel> GetPopularProfile(string since, string to);
        /// <summary>
        /// from and to default to empty strings and id_external_laboratory to 0, unlike the other
        /// two price charts, whose bounds are required.
        /// </summary>
        Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetPricesExternalTest(int idExam, string from = "", string to = "", int id_external_laboratory = 0);
        Task<string> DetailStaments(GetInformationStamentTransactions model);
        Task<string> Savepdf(List<AgreementDetail>? agreementDetails, int idCompany);
        /// <summary>
        /// Only id_company is required; the agreement, date bounds, exam and profile default to
        /// null, and GetTestSumPrice takes the same filters.
        /// </summary>
        Task<ExamPercentageInvoiceViewModel> GetTestPercentageExamInvoice(int id_company, int? id_agreement = null, string? from = null, string? to = null, int? id_exam = null, int? id_profile =null);
        Task<ExamPercentageInvoiceViewModel> GetTestSumPrice(int id_company, int? id_agreement = null, string? from = null, string? to = null, int? id_exam = null, int? id_profile = null);
    }
}
