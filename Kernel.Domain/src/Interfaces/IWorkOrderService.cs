/*
 * Declares the work order operations: creation (general and micro), search and filtered listing by
 * dates, branch, NIM, patient or company, detail and dashboard views, updates to status, comments,
 * doctors and patient files, cancellation, liquidation and devolution, cash and credit summaries,
 * reports and a paginated pending list. Every date range argument in these signatures is a string.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay;
using Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IWorkOrderService
    {
        /// <summary>
        /// CreateViewModel is named in full to select the WorkOrder version among the imported
        /// namespaces. id_user travels beside the model rather than inside it.
        /// </summary>
        Task<ResultViewModel> Create(Kernel.Domain.DTO.Configuration.WorkOrder.CreateViewModel model, int id_user);
        Task<string> CreteMicro(CreateMicroModel model,int id_user);
        Task<List<WorkOrderViewModel>> List();
        Task Delete(int id_work_order);
        Task<List<ListFilterWorkOrder>> SearchWorkOrderFromNim(string nim);
        /// <summary>
        /// date1 and date2 are strings. filtro_secciones carries the section filter as a list of
        /// ListSectionsWorkSheetDay.
        /// </summary>
        Task<List<ListFilterWorkOrder>> ListFilter(string date1, string date2, int id_branch, List<ListSectionsWorkSheetDay> filtro_secciones, int id_estatus_order);
        Task<List<ListFilterWorkOrder>> GetWorkOrdersFromRangeNim(DataFromRangeNim model);
        Task<string> CheckSpecimenFromWorkOrder(WorkOrderCheckSpecimenViewModel model);
        Task<List<ExamSpecimenCheck>> GetExamsCheckSpecimen(WorkSheetDayViewModel model);
        Task<string> GetDownloadSheetWorkDay(WorkSheetDayViewModel model);
        Task<ViewDetailWorkOrder> DetailWorkOrder(int id_work_order);
        /// <summary>
        /// Takes the printer point and the list of exams or profiles, and returns a string.
        /// </summary>
        Task<string> RePrint(int id_work_order,int id_printer_point,List<ExamProfileViewModel> list_examprofile);
        Task<List<ListFilterWorkOrder>> SearchWorkOrderFromPatient(int id_patient);
        Task<ListFilterWorkOrder> GetInformationWorkOrder(GetInformationWorkOrder model);
        /// <summary>
        /// nim is optional. date_from, date_to and type_discount must always be given.
        /// </summary>
        Task<List<DetailDiscount>> GetWorkOrdersDiscounts(string date_from, string date_to, int type_discount, string nim = "");
        Task<List<ListTestWorkOrder>> ListTestWorkOrder(int id_work_order);
        Task<List<ListWorkOrderByCompany>> ListWorkOrdersByCompany(int id_company);

        Task<List<ListDetailWorkOrderTest>> ListDetailTests(int id_work_order);
        Task<List<WorkOrderInvoiceViewModel>> GetInfoWorkOrderInvoiceClient(int id_client);

        /// <summary>
        /// Only id_company is required. id_exam and id_profile default to 0, and both date bounds
        /// are optional strings.
        /// </summary>
        Task<List<WorkOrderInvoiceViewModel>> GetInfoWorkOrderByCompany(int id_company,int id_exam = 0, int id_profile  = 0, string date_ini="", string date_end="");

        /// <summary>
        /// This call and the next two take the same filters: required string dates plus an optional
        /// branch and NIM, each defaulting to null.
        /// </summary>
        Task<DetailUrgentCriticTest> DetailUrgentCriticTest(string date_from, string date_to, int? id_branch = null, string nim = null);
        Task<ChartWorkOrderUrgentCriticModel> GetChartWorkOrderUrgentCritics(string date_from, string date_to, int? id_branch = null, string nim = null);
        Task<List<ListFilterWorkOrder>> ListDetailUrgentCriticTest(string date_from, string date_to, int? id_branch = null, string nim = null);

        Task<List<ListNimNotValidation>> ListNimNotValidations(string date_from = null, string date_to = null);

        /// <summary>
        /// Both dates default to null, and downloadPdf and downloadExcel both default to false.
        /// </summary>
        Task<string> DownloadReportNimNotValidation(string date_from = null, string date_to = null, bool downloadPdf = false, bool downloadExcel = false);
        Task SaveGlobalCommentsWorkOrder(WorkOrderComments model);
        Task<WorkOrderUpdateModel> DetailWorkOrderById(int id_work_order,int id_commercial_line);
        Task<ResultViewModel> UpdateWorkOrder(WorkOrderUpdateViewModel model);
        Task<WorkOrderCut> DetailAmount(int id_user,int id_branch);
        Task UpdateFilesPatient(int id_work_order,FilesPatientViewModel model);
        /// <summary>
        /// Only id_commercial_line is required. Every other filter is optional and defaults to
        /// null.
        /// </summary>
        Task<WorkOrderDashboard> DetailDashboard(int id_commercial_line,string nim = null,string date_from = null,string date_to = null,int? status_work_order = null,int? id_user = null,int? id_company = null,int? is_pending = null);
        Task<WorkOrderDashboard> DetailDashboardbyNim(int id_user, string nim);
        Task UpdateStatusWorkOrder(WorkOrderUpdateStatus model,int id_user);
        Task<List<Bi>> DetailPbi();
        /// <summary>
        /// Takes the same DataFromRangeNim as GetWorkOrdersFromRangeNim but returns
        /// ExamSpecimenCheck items instead of ListFilterWorkOrder.
        /// </summary>
        Task<List<ExamSpecimenCheck>> GetWorkOrdersFromRangeNim2(DataFromRangeNim model);
        /// <summary>
        /// Like ListFilter, but with id_estatus before the section list and an optional nullable
        /// specimen flag.
        /// </summary>
        Task<List<ListFilterWorkOrder>> ListPending(string date1, string date2, int id_branch, int id_estatus,List<ListSectionsWorkSheetDay> filtro_secciones,bool? specimen = null);
        Task CancelWorkOrder(CancelWorkOrderView model);
        Task LiquidedWorkOrder(LiquidedWorkOrderView model);
        Task SaveDevolution(WorkOrderSaveDevolution model);
        Task<List<ListGlobal>> ListGlobalCash(string date1, string date2);
        Task<ListGlobalSearch> DetailCashFlowGlobal(int id_user);
        Task<List<ListHistoricGlobal>> DetailCash(int id_user,GetListHistoric model);
        Task<List<ListPendingCredit>> DetailCredit(int id_branch);
        Task<List<UsersViewModel>> ListUser();
        Task<WorkOrderDashboard> DetailCashPayments(int id_commercial_line);
        /// <summary>
        /// Returns a WorkOrderDoctorViewModel. SaveDoctor, by contrast, returns nothing and takes
        /// the work order and doctor ids.
        /// </summary>
        Task<WorkOrderDoctorViewModel> DeleteDoctor(int id_work_order_doctor);
        Task SaveDoctor(int id_work_order, int id_doctor);
        Task<WorkOrderCashCredit> DetailCreditCash(int id_branch,string date_from = null,string date_to = null);
        /// <summary>
        /// Takes an IPaginationUtility and returns a PageResult. id_branch is optional and defaults
        /// to null.
        /// </summary>
        Task<PageResult<ListPendingWorkOrder>> GetListPending(IPaginationUtility pagination, int? id_branch = null);
        Task<List<ListExamProfileStatusView>> GetExambyWorkOrder(int id_work_order);
    }


}
