/*
 * Declares the exam service contract that the partial ExamService class implements. It covers the
 * exam catalog, setup of analytes and reference values, checking and running formulas, agreement
 * lookups, and result capture through validation and release. Every member returns a Task except
 * CreateAnalyteGroup and the five formula helpers (ValidarFormula, ValidarFormulaComplex,
 * EjecutarFormula, TestearFormula, GetFuncionesFormula), which run synchronously. Default values
 * of optional parameters are declared here. C# applies the interface's defaults when a call goes
 * through IExamService, so callers that omit an argument get these values.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    /// <summary>
    /// Exam operations: the exam catalog, its analytes and reference values, agreement lookups, and
    /// result capture, validation and release.
    /// </summary>
    public interface IExamService
    {
        /// <summary>
        /// Takes the whole exam view model and returns the stored Exam entities wrapped in a
        /// DataCollectionOperationResult, not a bare entity.
        /// </summary>
        Task<DataCollectionOperationResult<Exam>> CreateOrUpdate(ExamViewModel model);
        Task<List<AnalyteGroup>> GetExamAnalyteGroups(int id_exam);
        Task<List<Analyte>> GetExamAnalyteWithoutGroup(int id_exam);
        /// <summary>
        /// id_commercial_line is optional and defaults to null. The outcome comes back as a string,
        /// not as a thrown exception or a bool.
        /// </summary>
        Task<string> ExamValidation(int id_exam, int? id_commercial_line = null);
        /// <summary>
        /// Every identifier is required except id_exam_method, which is nullable. The captured
        /// value is passed as a string whatever the analyte type.
        /// </summary>
        Task UpdateLogs(int id_status_exam, int id_work_order_exam, int id_work_order, int id_user, int id_exam, string capture, int? id_exam_method, int id_type_analyte, int id_analyte);
        /// <summary>
        /// The member name is lower-case. C# is case-sensitive, so implementers and callers must
        /// match it exactly.
        /// </summary>
        Task updatelogsworkorder(int id_status_order, int id_work_order, int id_user);

        // exam catalog
        Task<DetailViewModel> Create(Kernel.Domain.DTO.Configuration.Exams.CreateViewModel model);
        Task Update(Kernel.Domain.DTO.Configuration.Exams.UpdateViewModel model);
        Task Delete(int id_exam);
        /// <summary>
        /// Only pagination is required. The other nine filters (search, is_referenced, is_simple,
        /// id_section, individual_sale, is_critic, is_complete, is_micro, show_also_micro) are
        /// nullable and default to null.
        /// </summary>
        Task<PageResult<ExamViewModel>> List(IPaginationUtility pagination, string? search = null, bool? is_referenced = null, bool? is_simple = null, int? id_section = null, bool? individual_sale = null, bool? is_critic = null, bool? is_complete = null, bool? is_micro = null, bool? show_also_micro = null);
        /// <summary>
        /// Has the same parameters and defaults as Get below. Both take validation_strict, which
        /// defaults to false.
        /// </summary>
        Task<ExamViewModel> GetExam(int id_exam, bool validation_strict = false);
        Task<ExamViewModel> Get(int id_exam, bool validation_strict = false);
        Task<List<ReferenceExamsModel>> ListReferenceExams();
        Task<List<ExamViewModel>> ListSimpleExams(int id_exam);
        Task<List<DetailViewModel>> ListDetail();
        Task UpdateCompleteExam(int id_exam);
        Task ValidateExam(ReleaseExam releaseExam, int id_user);
        Task ValidateProfile(ReleaseExam releaseExam, int id_user);
        Task<Dictionary<int, string>> GetReferencesTypes();
        Task<List<GetExamSectionsViewModel>> GetExamSections(int id_section);
        Task<List<GetReferencedExams>> GetReferencedTest(string query);
        Task UpdateDefaultExternalLaboratory(int id_exam, int id_external_laboratory);
        /// <summary>
        /// Beyond the three identifiers, the caller passes an ExamCapture and six lists that are
        /// already loaded: analytes, captured analytes, results, app codes and two method lists.
        /// </summary>
        Task<List<AnalyteCapture>> GetExamsAnalytes(int id_exam, int id_work_order_exam, bool is_simple, ExamCapture _exam_capture, List<Analyte> _list_analytes, List<WorkOrderExamAnalyte> _list_exam_analyte_capture_global, List<WorkOrderExamResult> _work_order_exam_result_aux_global, List<AppCode> _list_app_codes_global, List<MethodExam> _list_local_methods_app_global, List<MethodExam> _list_local_exam_methods_global);
        Task<List<MethodExam>> GetExamsAnalytesMethods(int id_exam, bool is_simple);
        Task UploadFile(UploadCsv model);
        Task UploadFileExamIndications(UploadCsv model);
        Task CreateOrUpdateExamIndications(CreateIndicationExamViewModel model);
        Task DeleteIndicationByExam(int id_exam, int id_exam_indication);
        Task<List<ListExamIndications>> ListIndicationsByExam(int id_exam);
        /// <summary>
        /// id_branch and id_commercial_line are required here. stric_validation and
        /// available_common_discount both default to true.
        /// </summary>
        Task<ExamWhitPrice> GetExamWithPrice(int id_branch, int id_exam, int id_commercial_line, int id_patient = 0, bool stric_validation = true, bool? is_membership = false, int id_company = 0, int id_doctor = 0, bool available_common_discount = true);
        /// <summary>
        /// Same result type as GetExamWithPrice, but branch, commercial line and patient are
        /// nullable. stric_validation and available_common_discount both default to false. Omitting
        /// them therefore gives the opposite defaults from GetExamWithPrice.
        /// </summary>
        Task<ExamWhitPrice> GetExamByQuote(int id_exam, int? id_branch = null, int? id_commercial_line = null, int? id_patient = null, bool stric_validation = false, int id_company = 0, int id_doctor = 0, bool? is_membership = false, bool available_common_discount = false);

        // analytes, reference values, alerts, precoded texts, formulas
        Task CreateOrUpdateAnalytes(List<CreateOrUpdateAnalyteViewModel> model);
        Task DeleteAnalyte(int id_analyte);
        Task<List<AnalyesFromExamViewModel>> GetAnalytesFromExam(int id_exam);
        Task OrderAnalytes(List<OrderAnalytesGroupViewModel> model);
        Task OrderAnalytesPrint(List<OrderAnalytesGroupViewModel> model);
        Task<List<AnalyteAvailableViewModel>> GetAnalytesAvailableFromExam(int id_exam);
        Task<List<AnalyteCapture>> GetAnalytesFromCurve(int id_exam, int id_work_order_exam, bool is_simple, List<CurveViewModel> _curve_view_model, ExamCapture _exam_capture, List<AnalyteCapture> _list_analyte_capture);
        /// <summary>
        /// Synchronous and returns the new group's id. CreateOrUpdateAnalytes stores that value as
        /// the analyte's id_analyte_group when an item names a group without giving an id.
        /// </summary>
        int CreateAnalyteGroup(int id_exam, string name_analyte_group);
        Task<List<GroupAnalyteViewModel>> GetGroupAnalytes(int id_exam);
        Task<List<TypeAnalyteViewModel>> GetTypeAnalytes(bool is_micro = false);
        Task<List<AnalyteNumberRangeViewModel>> GetAnalyteNumberCustomValues(int id_analyte);
        /// <summary>
        /// id_work_order_exam_analyte defaults to 0. The same default is used by the age and gender
        /// range and text alert lookups below.
        /// </summary>
        Task<List<AnalyteNumberAlertViewModel>> GetAnalyteNumberAlerts(int id_analyte, int id_work_order_exam_analyte = 0);
        Task DeleteAnalyteNumberCustomValues(int id_analyte_number_custom_value);
        Task DeleteAnalyteNumberAlert(int id_analyte_number_alert);
        Task<List<AnalyteAgeGenderRangeViewModel>> GetAnalyteAgeGenderRangesFromAnalyte(int id_analyte, int id_work_order_exam_analyte = 0);
        Task<IEnumerable<AnalyteAgeGenderRangeViewModel>> ListAnalyteAgeGenderRangeFromAnalyte(int id_analyte, int id_work_order_exam_analyte = 0);
        Task DeleteAnalyteAgeGenderRange(int id_analyte_age_gender_range);
        Task SaveGlobalReferenceValue(GlobalReferenceValeExam model);
        Task<GlobalReferenceValeExam> GlobalReferenceValue(int id_exam);
        Task<List<AnalyteTextAlertViewModel>> GetAnalyteTextAlerts(int id_analyte);
        Task<List<AnalyteTextAlertViewModel>> GetAnalyteTextAlertsByIdAnalyte(int id_analyte);
        Task<List<ListAnalyteTextAlerts>> GetAnalytesTextAlertsByAgeGender(int id_analyte_age_gender_range, int id_work_order_exam_analyte = 0);
        Task DeleteAnalyteTextAlert(int id_analyte_text_alert);
        Task<DataAnalyteComplex> GetDataAnalyteComplex(int id_analyte);
        Task<ComputeViewModel> GetAnalyteComplex(int id_analyte);
        ResultValidateCompute ValidarFormula(ComputeViewModel model);
        ResultValidateCompute ValidarFormulaComplex(ComputeViewModel model);
        /// <summary>
        /// Evaluates a formula string against a single double input and returns a double
        /// synchronously.
        /// </summary>
        double EjecutarFormula(string formula, double valor);
        List<ResultTestCompute> TestearFormula(TestComputeViewModel model);
        List<string> GetFuncionesFormula();
        Task SaveCommentByAnalyte(AnalytesCaptureComments model);
        Task SaveAnalytePrinChart(AnalyteSavePrintChart model);
        Task<List<PrecodedTextCapture>> GetPrecodedTexts(int id_analyte);
        Task<List<PrecodedTextCapture>> GetAvailablesPrecodedText(int id_analyte);
        /// <summary>
        /// CreateOrUpdateAnalytes calls this for precoded analytes that have a list_availables. It
        /// runs only after the AnalytePrecodedText row is saved, so id_analyte_precoded_text
        /// already has a value.
        /// </summary>
        Task CreateOrUpdateAvailables(CreateOrUpdateAvailable model);

        // agreement lookups from exams
        Task<Kernel.Domain.DTO.Configuration.Agreement.ValidateAgreement> GetAgreementFromCompany(int id_company, int examProfile, string type);
        Task<Kernel.Domain.DTO.Configuration.Agreement.ValidateAgreement> GetExistAgreement(int id_company, int id_doctor, int id_exam);
        Task<Kernel.Domain.DTO.Configuration.Agreement.ValidateAgreement> GetEpsConvenioHealthParams(int id_company, int id_doctor, int id_exam);

        // result capture, validation and release
        Task<List<AnalyesFromExamViewModel>> GetAnalytes(int id_exam);
        /// <summary>
        /// The captured result arrives as a string; id_study is nullable.
        /// </summary>
        Task<List<AnalyteTextAlertViewModel>> GetAlertByAnalytes(int id_exam, int id_analyte, string result, int id_work_order, int? id_study);
        Task<CaptureResultViewModel> CaptureFromNim(CaptureFromNimModel model);
        Task<CaptureResultViewModel> GetEditCaptura(CaptureFromNimModel model);
        Task<List<ItemAnalyteCapture>> SaveCapture(SaveCapture saveCapture, int id_user);
        Task UpdateHistoricInAnalyte(UpdateHistoricInAnalyte model);
        Task<CharthistoricAnalitValues> historicAnalitValues(int id_patient, int id_analyte);
        Task<List<BacteriumCapture>> GetWorkOrderExamResultAsync(int id_work_order_exam_result, string antibiogram);
        Task SaveCaptureResultsImagenology(saveCaptureImagenology saveCaptureImagenology, int id_user);
        Task<string> GetResultFileImagenology(int id_exam, int id_work_order_exam);
        Task ValidateAnalyte(ReleaseExam releaseExam, int id_user);
        /// <summary>
        /// Unlike ValidateExam and ValidateAnalyte, this release call returns a bool.
        /// </summary>
        Task<bool> ReleaseExam(ReleaseExam releaseExam, int id_user);
        Task<ValidReleaseExamModel> ValidReleaseExam(int id_exam);
        Task<DataReleaseWorkOrder> ReleaseWorkOrder(ReleaseWorkOrder releaseWorkOrder, int id_user);
        /// <summary>
        /// Returns an int, while UpdateMethodExamWOWR sets a given method and returns nothing.
        /// </summary>
        Task<int> UpdateMethodExam(int id_work_order_exam);
        Task UpdateMethodExamWOWR(int id_work_order_exam, int id_exam_method);
    }
}
