/*
 * Builds the read models used for result capture. They cover an exam's analyte configuration, the
 * alert texts of one analyte filtered by the work order's price id, and a full capture snapshot of
 * a work order. All three methods query the shared _context, and none of them writes to it.
 * CaptureFromNim loads the order's exams, analytes, result rows and imaging studies up front, then
 * walks each non-deleted exam and analyte, claiming a WorkOrderExamResult for each capture. Along
 * the way it gathers antibiotic rows for Smear and Cultures analytes and resolves a method name
 * through two in-memory caches. The per-exam ExamCapture objects are then grouped into one
 * ProfileCapture per work order exam and wrapped in a CaptureResultViewModel.
 */
using ApiLordario.Domain.Services;
using CsvHelper;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.DTO.Sinc.Out.ExternalLaboratory.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Command;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Returns one view model per analyte of the exam. Fields ending in _alt, the name, the
        /// print flags and the positions come from the analyte row itself. Type, precoded text,
        /// unit, compute, LOINC and info data come from (a.AnalyteReference ?? a), so an analyte
        /// that points at a reference analyte shows the referenced configuration. An exam with no
        /// analytes yields an empty list.
        /// </summary>
        public async Task<List<AnalyesFromExamViewModel>> GetAnalytes(int id_exam)
        {
            // The includes load every navigation the mapping reads, for both the analyte and its
            // reference, and ToListAsync runs the query before Select, so the mapping works in
            // memory. id_unit is taken from AnalyteNumber first, then AnalyteFreeText, then
            // ComplexAnalyteCompute. name_unit is formatted as unit and abbreviation, e.g. unit
            // "grams" with abbreviation "g" gives "grams (g)". integers, decimals, replace and
            // auto_select are read only for the analyte kinds named in each condition, and compute
            // is filled only when AnalyteNumber exists.
            List<AnalyesFromExamViewModel> analyesFromExamViewModels = (await _context.Analytes
                .Where(a => a.id_exam == id_exam)
                .Include(a => a.AnalyteGroup)
                .Include(a => a.TypeAnalyte)
                .Include(a => a.AnalytePrecodedText).ThenInclude(a => a.TypePrecodedText)
                .Include(a => a.AnalyteFreeText)
                .ThenInclude(x => x.Unit)
                .Include(a => a.AnalyteNumber)
                .Include(a => a.AnalyteNumber).ThenInclude(a => a.Unit)
                .Include(a => a.AnalyteNumber).ThenInclude(a => a.UnitTo)
                .Include(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteCompute)
                .Include(a => a.ComplexAnalyteCompute)
                .Include(a => a.Loinc)
                .Include(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteRange).ThenInclude(a => a.TypePrecodedText)
                .Include(a => a.InfoAnalyte)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.TypeAnalyte)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalytePrecodedText).ThenInclude(a => a.TypePrecodedText)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalyteNumber).ThenInclude(a => a.Unit)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalyteNumber).ThenInclude(a => a.UnitTo)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteCompute)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.ComplexAnalyteCompute)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.Loinc)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteRange).ThenInclude(a => a.TypePrecodedText)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.InfoAnalyte)
                .ToListAsync())
                .Select(a =>
                {
                    // For Qualitative, Microbiology and Complex analytes, id_type_precoded_text is
                    // the range's precoded type, or null when there is no range or no type. Other
                    // kinds use their AnalytePrecodedText's type, and get null when they have
                    // none.
                    return new AnalyesFromExamViewModel()
                    {
                        id_analyte = a.id_analyte,
                        id_analyte_group = a.id_analyte_group ?? 0,
                        id_type_analyte = a.id_type_analyte_alt,
                        id_info_analyte = a.id_info_analyte_alt,
                        app_code = a.app_code_alt,
                        code = a.code_alt,
                        id_type_precoded_text = (a.AnalyteReference ?? a).AnalytePrecodedText == null && a.id_type_analyte_alt != AnalyteType.Qualitative && a.id_type_analyte_alt != AnalyteType.Microbiology && a.id_type_analyte_alt != AnalyteType.Complex ? null
                        : (a.id_type_analyte_alt == AnalyteType.Qualitative || a.id_type_analyte_alt == AnalyteType.Microbiology || a.id_type_analyte_alt == AnalyteType.Complex) == true ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange != null && (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.TypePrecodedText != null ? (int?)(a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.TypePrecodedText.id_type_precoded_text
                           : null
                        : (a.AnalyteReference ?? a).AnalytePrecodedText.id_type_precoded_text
                        ,
                        name = a.name,
                        print = a.print,
                        position = a.position,
                        position_print = a.position_print,
                        required = a.required_alt,
                        id_unit = (a.AnalyteReference ?? a).AnalyteNumber == null ? ((a.AnalyteReference ?? a).AnalyteFreeText == null ? ((a.AnalyteReference ?? a).ComplexAnalyteCompute != null ? (a.AnalyteReference ?? a).ComplexAnalyteCompute.id_unit : null
                        ) : (a.AnalyteReference ?? a).AnalyteFreeText.id_unit
                        ) : (a.AnalyteReference ?? a).AnalyteNumber.id_unit,
                        id_unit_to = (a.AnalyteReference ?? a).AnalyteNumber != null ? (a.AnalyteReference ?? a).AnalyteNumber.id_unit_to : null,
                        name_type_analyte = (a.AnalyteReference ?? a).TypeAnalyte.name,
                        name_analyte_group = a.AnalyteGroup != null ? a.AnalyteGroup.name : null,
                        name_type_precoded_text = (a.AnalyteReference ?? a).AnalytePrecodedText == null && a.id_type_analyte_alt != AnalyteType.Qualitative && a.id_type_analyte_alt != AnalyteType.Microbiology ? null
                        : a.id_type_analyte_alt != AnalyteType.Qualitative && a.id_type_analyte_alt != AnalyteType.Microbiology ? (a.AnalyteReference ?? a).AnalytePrecodedText.TypePrecodedText.name
                           : (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.TypePrecodedText != null ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.TypePrecodedText.name
                           : null,
                        integers = a.id_type_analyte_alt == AnalyteType.Numeric || a.id_type_analyte_alt == AnalyteType.Compute || a.id_type_analyte_alt == AnalyteType.Qualitative || a.id_type_analyte_alt == AnalyteType.Microbiology || a.id_type_analyte_alt == AnalyteType.Complex ? (int?)(a.AnalyteReference ?? a).AnalyteNumber.integers : null,
                        decimals = a.id_type_analyte_alt == AnalyteType.Numeric || a.id_type_analyte_alt == AnalyteType.Compute || a.id_type_analyte_alt == AnalyteType.Qualitative || a.id_type_analyte_alt == AnalyteType.Microbiology || a.id_type_analyte_alt == AnalyteType.Complex ? (int?)(a.AnalyteReference ?? a).AnalyteNumber.decimals : null,
                        name_unit = (a.AnalyteReference ?? a).AnalyteNumber != null && (a.AnalyteReference ?? a).AnalyteNumber.id_unit != null ? $"{(a.AnalyteReference ?? a).AnalyteNumber.Unit.unit} ({(a.AnalyteReference ?? a).AnalyteNumber.Unit.abbreviation})" : null,
                        name_unit_to = (a.AnalyteReference ?? a).AnalyteNumber != null && (a.AnalyteReference ?? a).AnalyteNumber.id_unit_to != null ? $"{(a.AnalyteReference ?? a).AnalyteNumber.UnitTo.unit} ({(a.AnalyteReference ?? a).AnalyteNumber.UnitTo.abbreviation})" : null,
                        compute = (a.AnalyteReference ?? a).AnalyteNumber != null
                                                                ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteCompute != null ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteCompute.compute : (a.AnalyteReference ?? a).ComplexAnalyteCompute != null ? (a.AnalyteReference ?? a).ComplexAnalyteCompute.compute : null
                                                                : null,

                        replace = a.id_type_analyte_alt == AnalyteType.Qualitative || a.id_type_analyte_alt == AnalyteType.Microbiology ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.replace : null,
                        auto_select = a.id_type_analyte_alt == AnalyteType.Qualitative || a.id_type_analyte_alt == AnalyteType.Microbiology ? (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.auto_select : null,
                        loinc_num = a.loinc_num_alt,
                        component = (a.AnalyteReference ?? a).Loinc != null ? (a.AnalyteReference ?? a).Loinc.component : null,
                        is_analyte = (a.AnalyteReference ?? a).InfoAnalyte != null ? (a.AnalyteReference ?? a).InfoAnalyte.is_analyte : null,
                        print_bold_font = a.print_bold_font,
                        print_italics_font = a.print_italics_font,
                        print_underlined_font = a.print_underlined_font,
                        print_format_transform = a.print_format_transform,
                    };
                }).OrderBy(a => a.position).ToList();
            // Sorting runs on the mapped list by the analyte's own position, not the reference's,
            // and analytes with equal positions keep their load order.
            return analyesFromExamViewModels;

        }
        /// <summary>
        /// Builds alert data for one analyte of one exam. The work order's price id, read through
        /// PriceByWorkOrder.GetPriceIdByWorkOrder, selects which alert texts apply, so the same
        /// analyte can show different texts on orders with different prices.
        /// </summary>
        public async Task<List<AnalyteTextAlertViewModel>> GetAlertByAnalytes(int id_exam, int id_analyte, string result, int id_work_order, int? id_study)
        {
            // The Where clause matches exam and analyte id together, so the list is empty when the
            // analyte does not belong to the exam. alert_text and id_print_interpretative_data
            // come from the precoded positive type when the effective analyte has no
            // AnalyteNumber, and from its range otherwise. A numeric analyte without a range gets
            // null for both. Profile alerts prefer the analyte's own ProfielAnalyte link and fall
            // back to the effective analyte's ProfielAnalyteReference.
            List<AnalyteTextAlertViewModel> analyteTextAlertViewModel = (await _context.Analytes
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteRange).ThenInclude(a => a.AnalyteRangeAlertText)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.AnalytePrecodedText).ThenInclude(a => a.TypePrecodedText).ThenInclude(a => a.TypePrecodedTextPositive).ThenInclude(a => a.TypePrecodedTextPositiveAlertText)
                .Include(a => a.AnalyteReference).ThenInclude(a => a.ProfielAnalyteReference).ThenInclude(a => a.ProfileAnalyteAlertText)
                .Include(a => a.ProfielAnalyte).ThenInclude(a => a.ProfileAnalyteAlertText)
                .Include(a => a.AnalyteNumber).ThenInclude(a => a.AnalyteRange).ThenInclude(a => a.AnalyteRangeAlertText)
                .Include(a => a.AnalytePrecodedText).ThenInclude(a => a.TypePrecodedText).ThenInclude(a => a.TypePrecodedTextPositive).ThenInclude(a => a.TypePrecodedTextPositiveAlertText)
                .Include(a => a.ProfielAnalyteReference).ThenInclude(a => a.ProfileAnalyteAlertText)
                .Where(a => a.id_exam == id_exam && a.id_analyte == id_analyte)
                .ToListAsync())
                .Select(a =>
                {
                    // The price id of the work order is looked up again for each filter here.
                    // Every alert list holds only texts whose id_price equals the order's price
                    // id. When the order has no price id, or the analyte no profile link of its own
                    // or by reference, alert_profile is null, not an empty list.
                    return new AnalyteTextAlertViewModel()
                    {
                        alert_text = (a.AnalyteReference ?? a).AnalyteNumber == null ? (a.AnalyteReference ?? a).AnalytePrecodedText.TypePrecodedText.TypePrecodedTextPositive.TypePrecodedTextPositiveAlertText.Where(x => x.id_price == ApiLordario.Domain.Services.PriceByWorkOrder.GetPriceIdByWorkOrder(_context, id_work_order)).Select(a => a.alert_text).ToList()
                            : ((a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange == null ? null : (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange.AnalyteRangeAlertText.Where(x => x.id_price == ApiLordario.Domain.Services.PriceByWorkOrder.GetPriceIdByWorkOrder(_context, id_work_order)).Select(a => a.alert_text).ToList()),
                        id_print_interpretative_data = (a.AnalyteReference ?? a).AnalyteNumber == null ? (a.AnalyteReference ?? a).AnalytePrecodedText.TypePrecodedText.TypePrecodedTextPositive
                            .id_print_interpretative_data :
                            (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange == null ? null :
                            (a.AnalyteReference ?? a).AnalyteNumber.AnalyteRange
                            .id_print_interpretative_data,
                        id_profile = a.id_profile,
                        id_analyte = a.id_analyte,
                        alert_profile = ApiLordario.Domain.Services.PriceByWorkOrder.GetPriceIdByWorkOrder(_context, id_work_order) != null ?
                            (a.ProfielAnalyte != null ? (a.ProfielAnalyte.ProfileAnalyteAlertText.Where(x => x.id_price == ApiLordario.Domain.Services.PriceByWorkOrder.GetPriceIdByWorkOrder(_context, id_work_order)).Select(a => a.alert_text).ToList()) :
                            (a.AnalyteReference ?? a).ProfielAnalyteReference?.ProfileAnalyteAlertText.Where(x => x.id_price == ApiLordario.Domain.Services.PriceByWorkOrder.GetPriceIdByWorkOrder(_context, id_work_order)).Select(a => a.alert_text).ToList()) : null
                    };
                })
                .ToList();
            return analyteTextAlertViewModel;
        }
        /// <summary>
        /// Builds the capture snapshot for model.id_work_order. The order and at least one
        /// non-deleted exam must exist, because the method reads the first exam and the order's
        /// fields directly. For each exam it emits an ExamCapture of analyte captures and bacteria
        /// when the exam has analytes, plus a second ExamCapture when an imaging study is found.
        /// One exam can therefore contribute zero, one or two ExamCaptures.
        /// </summary>
        public async Task<CaptureResultViewModel> CaptureFromNim(CaptureFromNimModel model)
        {
            // Flat list of every ExamCapture built in the first loop; the second loop regroups it
            // by id_exam.
            List<ExamCapture> examCaptures = new List<ExamCapture>();
            // One entry per non-deleted work order exam, filled only after all exam captures
            // exist.
            List<ProfileCapture> profileCaptures = new List<ProfileCapture>();

            // Only exams whose status is not Delete are loaded. The exam configuration is attached
            // because flags, modality, section and loinc are read from it for every capture.
            List<WorkOrderExam> workOrderExams = await _context.WorkOrderExam.Include(a => a.exam)
                .Where(a => a.id_work_order == model.id_work_order && a.id_exam_status != ExamsStatus.Delete)
                .ToListAsync();

            // Reads the laboratory of the first loaded exam. First fails when the order has no
            // non-deleted exams, so an empty order stops here before any capture is built.
            int id_laboratory = _context.Exams.Where(a => a.id_exam == workOrderExams.First().id_exam).First().id_laboratory;

            // Read later for motive_id in each capture and for client_signature and id_exam_group
            // in the result. FirstOrDefaultAsync gives null for an unknown id.
            WorkOrder workOrder = await _context.WorkOrder.Where(a => a.id_work_order == model.id_work_order).Select(a => a).FirstOrDefaultAsync();

            // hemolized, id_branch_mobile, recaptura and interpretation are not reassigned in this
            // method, so every analyte capture receives null or false for them.
            string hemolized = null;

            string id_branch_mobile = null;

            bool recaptura = false;

            bool interpretation = false;

            WorkOrderLogs workOrderLogs = await _context.Work_Order_Logs.Where(a => a.id_work_order == model.id_work_order).FirstOrDefaultAsync();

            Branch branch = await _context.Branch.Where(a => a.name == (workOrderLogs == null ? null : workOrderLogs.branch)).FirstOrDefaultAsync();

            // ------ Area que obtiene todos los analitos de los examenes; solo los capturados se muestran.
            List<Analyte> analytes = await _context.Analytes
                .Where(a => workOrderExams.Select(a => a.id_exam).Contains(a.id_exam))
                .ToListAsync();

            // ------ Area que obtiene todos los resultados.
            List<WorkOrderExamAnalyte> workOrderExamAnalytes = await _context.WorkOrderExamAnalyte.Include(a => a.WorkOrderExamResult).Where(a => workOrderExams.Select(a => a.id_work_order_exam).Contains(a.WorkOrderExamResult.id_work_order_exam)).ToListAsync();

            // ------ Area que obtiene todos los estudios de imagenologia.
            List<WorkOrderExamImagenology> workOrderExamsImagenology = await _context.WorkOrderExamImagenology.Include(x => x.WorkOrderExamResult).Where(x => workOrderExams.Select(a => a.id_work_order_exam).Contains(x.WorkOrderExamResult.id_work_order_exam)).ToListAsync();

            // Seeds the list of results that every later result lookup skips, so deleted,
            // non-validated results of these exams are never claimed. The Smear and Cultures
            // branches append each result they claim, which keeps a claimed result away from any
            // later lookup in this call.
            List<WorkOrderExamResult> workOrderExamResults = await _context.WorkOrderExamResult.Where(x => workOrderExams.Select(a => a.id_work_order_exam).Contains(x.id_work_order_exam) && x.id_status == ExamStatus.Delete && x.validated != true).ToListAsync();

            // App codes referenced by the loaded result rows, kept in memory so each analyte's
            // method id is found without another query to AppCodes.
            List<AppCode> appCodes = await _context.AppCodes.Where(a => workOrderExamAnalytes.Select(a => a.id_app_code).Contains(a.id_app_code)).ToListAsync();

            // Cache of exam-level methods, looked up by id_exam; it holds only methods that were
            // found.
            List<MethodExam> methodExamsForExam = new List<MethodExam>();

            // Cache of analyte-level methods found through app codes; it also holds only methods
            // that were found.
            List<MethodExam> methodExamsForAnalyte = new List<MethodExam>();

            List<Entities.Configuration.ProfileExam> profileExams = await _context.ProfileExams.Include(a => a.Profile).Include(a => a.Exam).Where(a => workOrderExams.Select(a => a.id_exam).Contains(a.id_exam)).ToListAsync();

            // First pass: builds the ExamCaptures for each work order exam in load order.
            foreach (WorkOrderExam workOrderExam in workOrderExams)
            {
                // Repeats the status filter of the load query.
                if (workOrderExam.id_exam_status == ExamsStatus.Delete)
                    continue;

                // The exam's configuration supplies the flags shared by all captures of this exam.
                Exam exam = workOrderExam.exam;

                // ------ Obtener todos los analitos del examen.
                List<Analyte> analytesFromExam = analytes.Where(a => a.id_exam == workOrderExam.id_exam).ToList();

                // An exam with no analytes adds no result capture, but it can still
                // add an imaging capture below.
                bool existsAnalytes = analytesFromExam.Count > 0 ? true : false;

                // Shared by every pass over this exam's analytes and handed to the exam's
                // ExamCapture at the end.
                List<AnalyteCapture> myAnalyteCaptures = new List<AnalyteCapture>();

                // Collects antibiotic rows and placeholder entries across all analytes of the same
                // exam, so a later analyte can see rows gathered by an earlier one.
                List<BacteriumCapture> myBacteriumCaptures = new List<BacteriumCapture>();

                bool existBacterium = false;

                // Not assigned anything else here, so interpretative_data is null in every capture
                // whatever exam.Profile holds.
                string interpretative_data = null;

                if (existsAnalytes == true)
                {
                    if(exam.id_exam == 10315)
                    {
                        Console.WriteLine("word order exam");
                    }
                    // ------ Obtener todos los resultados que estan relacionados con el examen actual o el examen evaluado en el ciclo.
                    List<WorkOrderExamAnalyte> workOrderExamAnalytesFromExam = workOrderExamAnalytes.Where(a => a.WorkOrderExamResult.id_work_order_exam == workOrderExam.id_work_order_exam).ToList();
                    // Analytes are processed in load order. Those without a result row for this
                    // work order exam are skipped below, so only captured analytes reach the
                    // output.
                    foreach (Analyte analyte in analytesFromExam)
                    {

                        // ------- Obtener el resultado del analito actual o el analito evaluado en el ciclo.
                        WorkOrderExamAnalyte workOrderExamAnalyteFromAnalyte = workOrderExamAnalytesFromExam.Where(a => a.id_analyte == analyte.id_analyte).FirstOrDefault();
                        // From here on, the capture copies text, comments, id_device and app code
                        // from this row. Null text becomes "-------", and a non-null id_device
                        // triggers a query for the device name.
                        if (workOrderExamAnalyteFromAnalyte == null)
                            continue;

                        // Counts this analyte's result rows. With more than one, the block below
                        // runs once per row and each pass tries to claim another
                        // WorkOrderExamResult. Every pass still reads text, comments, device and
                        // app code from the same first row. With exactly one row, the else branch
                        // builds a single capture.
                        int number = workOrderExamAnalytesFromExam.Where(a => a.id_analyte == analyte.id_analyte).Count();
                        if (number > 1)
                        {
                            // Example: a Smear analyte with two rows, on an order whose unclaimed
                            // results are 501 and 502, claims 501 on the first pass and 502 on the
                            // second. A third pass would find none and add no capture.
                            for (int i = 0; i < number; i++)
                            {
                                if (exam.id_exam == 3817 && workOrderExamAnalyteFromAnalyte.id_analyte == 58322)
                                {
                                    Console.WriteLine("word order exam");
                                }

                                // Exam flags are recomputed on each pass from the same exam and
                                // work order exam, so every pass gets the same values.
                                bool existsCollectionDate = false;

                                bool EnableToSIAL = false;

                                // Stays null for exams whose id_exam_class is not 5. For class 5
                                // it becomes false, or true when view_image_jpg is true.
                                bool? ViewReportImage = null;

                                bool UltraSound = false;

                                bool Xray = false;

                                bool MRI = false;

                                bool Mammography = false;

                                bool SmearAndCultures = false;


                                // SmearAndCultures follows the exam's study_type; a null
                                // study_type leaves it false.
                                if (exam.study_type != null)
                                {
                                    if ((bool)exam.study_type == true)
                                    {
                                        Console.WriteLine("id_work_order_exam = " + workOrderExam.id_work_order_exam);
                                        SmearAndCultures = true;
                                    }
                                }

                                if (exam.id_exam_class == 5)
                                {
                                    ViewReportImage = false;

                                    if (exam.view_image_jpg != null)
                                    {
                                        if (exam.view_image_jpg == true)
                                        {
                                            ViewReportImage = true;
                                        }

                                    }
                                }

                                // A collection date makes the capture's id_scan_state Completed
                                // instead of the exam's own status. It is also required for
                                // enable_to_resend, together with enable_to_sial true and
                                // PartialCompleted status.
                                if (workOrderExam.collection_date != null)
                                {
                                    existsCollectionDate = true;
                                }


                                // Only an explicit true sets EnableToSIAL; null and false both
                                // leave it false.
                                if (exam.enable_to_sial != null)
                                {
                                    if ((bool)exam.enable_to_sial == true)
                                    {
                                        EnableToSIAL = true;
                                    }
                                }

                                // Only the first matching branch sets a flag, so at most one of
                                // Xray, MRI, UltraSound and Mammography is true. Each test accepts
                                // either the Modality row id or id_modality. When Modality is
                                // null, no flag is set even if id_modality would match.
                                if (exam.Modality != null)
                                {
                                    if (exam.Modality.id == 1010012 || exam.id_modality == 100001)
                                    {
                                        //X_Ray
                                        Xray = true;
                                    }
                                    else if (exam.Modality.id == 1010001 || exam.id_modality == 100002)
                                    {
                                        //RM
                                        MRI = true;

                                    }
                                    else if (exam.Modality.id == 1010002 || exam.id_modality == 100003)
                                    {
                                        //ultra_sound
                                        UltraSound = true;

                                    }
                                    else if(exam.Modality.id == 1010008 || exam.id_modality == 100009)
                                    {
                                        //Mamografia
                                        Mammography = true;
                                    }
                                }

                                // The claimed result must belong to this work order exam, be bound
                                // to no analyte or to this analyte, and not be in the exclusion
                                // list.
                                WorkOrderExamResult workOrderExamResult;
                                // Smear and Cultures analytes also gather antibiotic rows. When no
                                // result can be claimed, the pass ends without a capture.
                                if (analyte.id_type_analyte == AnalyteType.Smear || analyte.id_type_analyte == AnalyteType.Cultures)
                                {

                                    // No ordering is applied, so the database decides which
                                    // matching result comes first.
                                    workOrderExamResult = await _context.WorkOrderExamResult
                                        .Where(a => a.id_work_order_exam == workOrderExam.id_work_order_exam && (a.id_analyte == null || a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte) && !workOrderExamResults.Select(a => a.id_work_order_exam_result).Contains(a.id_work_order_exam_result))
                                        .FirstOrDefaultAsync();

                                    if (workOrderExamResult != null)//microorganisms
                                    {

                                        // aux is a deferred query of this analyte's Positive
                                        // antibiotic rows on the claimed result. It does not run
                                        // on its own; it is composed into the next query.
                                        var aux = (from y in _context.WorkOrderExamAntibiotics
                                                   where y.result == ResultPositiveNegative.Positive
                                                                  && y.id_work_order_exam == workOrderExam.id_work_order_exam
                                                                  && y.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte
                                                                  && y.id_work_order_exam_result == workOrderExamResult.id_work_order_exam_result
                                                   select new BacteriumCapture()
                                                   {
                                                       id_analyte = y.id_analyte,
                                                       id_antibiotic = y.id_antibiotic,
                                                       id_germ = y.id_germ,
                                                   });

                                        // ------- Obtener todos los antibioticos que pertenecen al resultado actual o el resultado evaluado en el ciclo.
                                        List<BacteriumCapture> myAntibioticCaptures = await (from y in _context.WorkOrderExamAntibiotics
                                                                                             where (y.result == ResultPositiveNegative.Positive || y.result == ResultPositiveNegative.Intermediate)
                                                                                                                            && y.id_work_order_exam == workOrderExam.id_work_order_exam
                                                                                                     && y.id_work_order_exam_result == workOrderExamResult.id_work_order_exam_result
                                                                                           && (y.id_germ == aux.First().id_germ && y.id_analyte == aux.First().id_analyte && !aux.Select(a => a.id_antibiotic).Contains(y.id_antibiotic) ? false : true)
                                                                                             join z in _context.Antibiotics
                                                                                             on y.id_antibiotic equals z.id_mic_antibiotic
                                                                                             join germ in _context.Germs
                                                                                             on y.id_germ equals germ.id_germ
                                                                                             join x in _context.Analytes
                                                                                             on y.id_analyte equals x.id_analyte
                                                                                             select new BacteriumCapture()
                                                                                             {
                                                                                                 // The outer query keeps Positive and Intermediate
                                                                                                 // rows of the claimed result for any analyte of this
                                                                                                 // work order exam. Its last filter drops a row only
                                                                                                 // when it shares germ and analyte with the first aux
                                                                                                 // row and its antibiotic is not among aux's
                                                                                                 // antibiotics. Example: if aux holds germ G, analyte
                                                                                                 // 7 and antibiotics 1 and 2, an Intermediate row for
                                                                                                 // G, 7 and antibiotic 3 is dropped. Inner joins drop
                                                                                                 // rows with no antibiotic, germ or analyte match,
                                                                                                 // and sensitivity receives the analyte's name.
                                                                                                 id_antibiotic = z.id_mic_antibiotic,
                                                                                                 antibiotic = z.antibiotic,
                                                                                                 id_germ = germ.id_germ,
                                                                                                 germ = germ.name,
                                                                                                 sensitivity = x.name,
                                                                                                 degreesMicrogr = y.degrees_microgr,
                                                                                                 result = y.result,
                                                                                                 observation = y.observation,
                                                                                                 id_analyte = y.id_analyte,
                                                                                                 morphology = y.morphology,
                                                                                                 ageGroup = y.age_group
                                                                                             }).ToListAsync();

                                        // Appended to the exam-wide list, so repeated passes add
                                        // the rows of each result they claim.
                                        myBacteriumCaptures.AddRange(myAntibioticCaptures);

                                        // Marking the result as claimed makes the next pass or
                                        // analyte claim a different one.
                                        workOrderExamResults.Add(workOrderExamResult);
                                    }
                                    else
                                    {
                                        // Inside the for loop, this continue moves to the next
                                        // pass, not to the next analyte.
                                        continue;
                                    }
                                }
                                else
                                {

                                    // Takes the lowest-id unclaimed result. This branch does not
                                    // add it to the exclusion list, so each pass of the same
                                    // analyte gets the same result.
                                    workOrderExamResult = await _context.WorkOrderExamResult
                                       .Where(a => a.id_work_order_exam == workOrderExam.id_work_order_exam && (a.id_analyte == null || a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte))
                                       .Where(a => !workOrderExamResults.Select(a => a.id_work_order_exam_result).Contains(a.id_work_order_exam_result))
                                       .OrderBy(a => a.id_work_order_exam_result)
                                       .FirstOrDefaultAsync();
                                    // Without any matching result, this pass adds no capture.
                                    if (workOrderExamResult == null) continue;

                                    // m_n and a_n stay null and only fill the placeholder built
                                    // below.
                                    string m_n = null;
                                    string a_n = null;
                                    // When bacteria rows carrying this analyte's id are already in
                                    // the exam's list, a placeholder with null m_n and a_n is
                                    // appended for it. Example: rows gathered earlier with
                                    // id_analyte 7 make each pass for analyte 7 add one
                                    // placeholder.
                                    if ((existBacterium = myBacteriumCaptures.Where(a => a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte).Count() > 0 ? true : false) == true)
                                        myBacteriumCaptures.Add(new BacteriumCapture()
                                        {
                                            m_n = m_n,
                                            a_n = a_n,
                                            id_analyte = workOrderExamAnalyteFromAnalyte.id_analyte
                                        });
                                }

                                // The order's price id is read again on each pass and selects the
                                // exam method below.
                                int? id_price = _context.WorkOrder.Find(model.id_work_order).id_price;

                                MethodExam methodExamforExam;
                                // Reuses the method already found for this exam, so the query runs
                                // at most once per exam once a method exists.
                                if (methodExamsForExam.Where(a => a.id_exam == exam.id_exam).FirstOrDefault() != null)
                                {
                                    methodExamforExam = methodExamsForExam.Where(a => a.id_exam == exam.id_exam).First();
                                }
                                else
                                {
                                    // Takes the highest id_exam_method among the exam's methods
                                    // for the order's price id. The next query turns it into a
                                    // MethodExam carrying the method name.
                                    int? id_exam_method = await _context.ExamMethods.Where(a => a.id_exam == exam.id_exam && a.id_price == id_price).OrderByDescending(a => a.id_exam_method).Select(a => a.id_exam_method).FirstOrDefaultAsync();

                                    methodExamforExam = await _context.ExamMethods.Include(e => e.AppCodeMethod).ThenInclude(e => e.Method)
                                        .Where(a => a.id_exam == exam.id_exam && a.id_exam_method == id_exam_method).Select(a => new MethodExam()
                                        {
                                            id_method = a.AppCodeMethod.id_method,
                                            id_exam = a.id_exam,
                                            name = a.AppCodeMethod.Method.name
                                        }).FirstOrDefaultAsync();


                                    // Only a found method is cached, so a miss is looked up again
                                    // on the next pass for this exam.
                                    if (methodExamforExam != null)
                                        methodExamsForExam.Add(methodExamforExam);


                                }
                                MethodExam methodExamForAnalyte;
                                // A cached analyte method is reused when one matches both
                                // conditions. Otherwise the row's id_app_code selects an AppCode,
                                // whose id_app_code_method selects a non-deleted AppCodeMethod and
                                // its name. Without such an app code there is no analyte method,
                                // and the capture's exam_method falls back to the exam method's
                                // name.
                                if (methodExamsForAnalyte.Where(a => a.id_exam == exam.id_exam && a.id_analyte == analyte.id_analyte).FirstOrDefault() != null)
                                {
                                    methodExamForAnalyte = methodExamsForAnalyte.Where(a => a.id_analyte == analyte.id_analyte).First();
                                }
                                else
                                {

                                    // ------- Revisa si el analito actual o el analito evaluado en el ciclo, tiene un metodo que fue buscado por el NIM.
                                    int? id_app_code_method = appCodes
                                        .Where(a => a.id_app_code == workOrderExamAnalyteFromAnalyte.id_app_code)
                                        .Select(a => a.id_app_code_method)
                                        .FirstOrDefault();
                                    // ------- Si se encontro un metodo, buscar el nombre del metodo. Sino, se buscar el metodo que tiene el examen.
                                    if (id_app_code_method != null)
                                        methodExamForAnalyte = await _context.AppCodeMethods.Include(a => a.Method).Where(a => a.id_app_code_method == id_app_code_method && a.deleted_at == null)
                                            .Select(a => new MethodExam()
                                            {
                                                id_method = a.id_method,
                                                id_exam = workOrderExamAnalyteFromAnalyte.id_work_order_exam_analyte,
                                                name = a.Method.name
                                            }).FirstOrDefaultAsync();
                                    else
                                        methodExamForAnalyte = null;



                                    // Misses are not stored, so each one repeats the lookup on
                                    // later passes.
                                    if (methodExamForAnalyte != null)
                                        methodExamsForAnalyte.Add(methodExamForAnalyte);

                                }

                                // ------- Guardar en la lista ScanState para que el NIM terminara de capturar el examen actual o el examen evaluado en el ciclo, completado.
                                myAnalyteCaptures.Add(
                                    new AnalyteCapture()
                                    {
                                        id_work_order_exam = workOrderExam.id_work_order_exam,
                                        id_analyte = analyte.id_analyte,
                                        result = workOrderExamAnalyteFromAnalyte.text == null ? "-------" : workOrderExamAnalyteFromAnalyte.text,
                                        visible = analyte.visible,
                                        observation = workOrderExamAnalyteFromAnalyte.comments,
                                        hemolized = hemolized,
                                        interpretative_data = exam.Profile == null ? interpretative_data : null,
                                        id_device = workOrderExamAnalyteFromAnalyte.id_device,
                                        device = workOrderExamAnalyteFromAnalyte.id_device == null ? null : (await _context.Devices.Where(a => a.id_device == workOrderExamAnalyteFromAnalyte.id_device).FirstOrDefaultAsync()).name,
                                        price = workOrderExam.price,
                                        visible_with_zero_price = null,
                                        id_scan_state = existsCollectionDate == true ? ExamsStatus.Completed : workOrderExam.id_exam_status,
                                        idExam = workOrderExamAnalyteFromAnalyte.id_work_order_exam_analyte,
                                        EnableToSial = EnableToSIAL,
                                        loinc = exam.loinc,
                                        requires_membership = exam.requires_membership == null ? false : (bool)exam.requires_membership,
                                        id_analysis_type = exam.id_analysis_type == null ? 1 : (int)exam.id_analysis_type,
                                        id_exam = exam.id_exam,
                                        id_exam_result = workOrderExamResult == null ? null : workOrderExamResult.id_work_order_exam_result,
                                        ViewReportImage = ViewReportImage,
                                        id_device_mobile = id_branch_mobile,
                                        enable_to_resend = existsCollectionDate == true && exam.enable_to_sial == true && workOrderExam.id_exam_status == ExamsStatus.PartialCompleted ? true : false,
                                        buenaCalidad = workOrderExam.buenaCalidad,
                                        recaptura = recaptura,
                                        validated = workOrderExam.validated_at != null ? true : false,
                                        interpretation = interpretation,
                                        sample = workOrderExam.sample,
                                        enable_to_result_report_sign = exam.enable_to_result_report_sign,
                                        enable_to_checksignature = exam.enable_to_checksignature,
                                        visible_in_camera_capture = exam.visible_in_camera_capture,
                                        visible_in_print_report = analyte.visible_in_print_report,
                                        motive_id = workOrder.id_work_order,
                                        draw_code = workOrderExam.draw_code,
                                        exemptsurveillance = exam.exemptsurveillance,
                                        UltraSound = UltraSound,
                                        Xray = Xray,
                                        MRI = MRI,
                                        Mammography = Mammography,
                                        SmearAndCultures = SmearAndCultures,
                                        exam_section = workOrderExamAnalyteFromAnalyte.Analyte != null && workOrderExamAnalyteFromAnalyte.Analyte.AnalyteSection != null ? workOrderExamAnalyteFromAnalyte.Analyte.AnalyteSection.Section.name : null,
                                        exam_method = methodExamForAnalyte != null ? methodExamForAnalyte.name : methodExamforExam?.name,
                                        print_bold_font = analyte.print_bold_font,
                                        print_format_transform = analyte.print_format_transform,
                                        print_italics_font = analyte.print_italics_font,
                                        print_underlined_font = analyte.print_underlined_font
                                    });
                            }
                        }
                        else
                        {
                            if (exam.id_exam == 3817 && workOrderExamAnalyteFromAnalyte.id_analyte == 58322)
                            {
                                Console.WriteLine("word order exam");
                            }
                            // The single-row branch derives the same flags as the multi-row
                            // branch, once.
                            bool existsCollectionDate = false;

                            bool EnableToSIAL = false;

                            bool? ViewReportImage = null;

                            bool UltraSound = false;

                            bool Xray = false;

                            bool MRI = false;

                            bool Mammography = false;

                            bool SmearAndCultures = false;


                            if (exam.study_type != null)
                            {
                                if ((bool)exam.study_type == true)
                                {
                                    SmearAndCultures = true;
                                }
                            }

                            // As above: null outside class 5, and true only when view_image_jpg is
                            // true.
                            if (exam.id_exam_class == 5)
                            {
                                ViewReportImage = false;

                                if (exam.view_image_jpg != null)
                                {
                                    if (exam.view_image_jpg == true)
                                    {
                                        ViewReportImage = true;
                                    }

                                }
                            }

                            // A collection date switches id_scan_state to Completed in this
                            // capture.
                            if (workOrderExam.collection_date != null)
                            {
                                existsCollectionDate = true;
                            }


                            if (exam.enable_to_sial != null)
                            {
                                if ((bool)exam.enable_to_sial == true)
                                {
                                    EnableToSIAL = true;
                                }
                            }

                            // At most one imaging flag is set, and none when Modality is null.
                            if (exam.Modality != null)
                            {
                                if (exam.Modality.id == 1010012 || exam.id_modality == 100001)
                                {
                                    //X_Ray
                                    Xray = true;
                                }
                                else if (exam.Modality.id == 1010001 || exam.id_modality == 100002)
                                {
                                    //RM
                                    MRI = true;

                                }
                                else if (exam.Modality.id == 1010002 || exam.id_modality == 100003)
                                {
                                    //ultra_sound
                                    UltraSound = true;

                                }
                                else if(exam.Modality.id == 1010008 || exam.id_modality == 100009)
                                {
                                    //Mamografia
                                    Mammography = true;
                                }
                            }

                            WorkOrderExamResult workOrderExamResult;
                            // Smear and Cultures analytes claim a result as in the multi-row
                            // branch and append it to the exclusion list.
                            if (analyte.id_type_analyte == AnalyteType.Smear || analyte.id_type_analyte == AnalyteType.Cultures)
                            {

                                workOrderExamResult = await _context.WorkOrderExamResult
                                    .Where(a => a.id_work_order_exam == workOrderExam.id_work_order_exam && (a.id_analyte == null || a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte) && !workOrderExamResults.Select(a => a.id_work_order_exam_result).Contains(a.id_work_order_exam_result))
                                    .FirstOrDefaultAsync();

                                if (workOrderExamResult != null)//microorganisms
                                {

                                    // Deferred filter source for the antibiotic query below; it is
                                    // not executed separately.
                                    var aux = (from y in _context.WorkOrderExamAntibiotics
                                               where y.result == ResultPositiveNegative.Positive
                                                              && y.id_work_order_exam == workOrderExam.id_work_order_exam
                                                              && y.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte
                                                              && y.id_work_order_exam_result == workOrderExamResult.id_work_order_exam_result
                                               select new BacteriumCapture()
                                               {
                                                   id_analyte = y.id_analyte,
                                                   id_antibiotic = y.id_antibiotic,
                                                   id_germ = y.id_germ,
                                               });

                                    // ------- Obtener todos los antibioticos que pertenecen al resultado actual o el resultado evaluado en el ciclo.
                                    List<BacteriumCapture> myAntibioticCaptures = await (from y in _context.WorkOrderExamAntibiotics
                                                                                         where (y.result == ResultPositiveNegative.Positive || y.result == ResultPositiveNegative.Intermediate)
                                                                                                                        && y.id_work_order_exam == workOrderExam.id_work_order_exam
                                                                                                 && y.id_work_order_exam_result == workOrderExamResult.id_work_order_exam_result
                                                                                       && (y.id_germ == aux.First().id_germ && y.id_analyte == aux.First().id_analyte && !aux.Select(a => a.id_antibiotic).Contains(y.id_antibiotic) ? false : true)
                                                                                         join z in _context.Antibiotics
                                                                                         on y.id_antibiotic equals z.id_mic_antibiotic
                                                                                         join germ in _context.Germs
                                                                                         on y.id_germ equals germ.id_germ
                                                                                         join x in _context.Analytes
                                                                                         on y.id_analyte equals x.id_analyte
                                                                                         select new BacteriumCapture()
                                                                                         {
                                                                                             // Same selection as the multi-row branch: Positive
                                                                                             // and Intermediate rows of the claimed result,
                                                                                             // joined to antibiotic, germ and analyte.
                                                                                             id_antibiotic = z.id_mic_antibiotic,
                                                                                             antibiotic = z.antibiotic,
                                                                                             id_germ = germ.id_germ,
                                                                                             germ = germ.name,
                                                                                             sensitivity = x.name,
                                                                                             degreesMicrogr = y.degrees_microgr,
                                                                                             result = y.result,
                                                                                             observation = y.observation,
                                                                                             id_analyte = y.id_analyte,
                                                                                             morphology = y.morphology,
                                                                                             ageGroup = y.age_group
                                                                                         }).ToListAsync();

                                    myBacteriumCaptures.AddRange(myAntibioticCaptures);

                                    // Marks the result as claimed for the following analytes of
                                    // this and later exams.
                                    workOrderExamResults.Add(workOrderExamResult);
                                }
                                else
                                {
                                    // Here continue moves to the next analyte, so no capture is
                                    // built for this one.
                                    continue;
                                }
                            }
                            else
                            {

                                // Lowest-id unclaimed result; it is not added to the exclusion
                                // list.
                                workOrderExamResult = await _context.WorkOrderExamResult
                                   .Where(a => a.id_work_order_exam == workOrderExam.id_work_order_exam && (a.id_analyte == null || a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte))
                                   .Where(a => !workOrderExamResults.Select(a => a.id_work_order_exam_result).Contains(a.id_work_order_exam_result))
                                   .OrderBy(a => a.id_work_order_exam_result)
                                   .FirstOrDefaultAsync();
                                // Without a matching result, the analyte gets no capture.
                                if (workOrderExamResult == null) continue;

                                // Adds one placeholder when bacteria rows with this analyte's id
                                // are already in the exam's list.
                                if ((existBacterium = myBacteriumCaptures.Where(a => a.id_analyte == workOrderExamAnalyteFromAnalyte.id_analyte).Count() > 0 ? true : false) == true)
                                    myBacteriumCaptures.Add(new BacteriumCapture()
                                    {
                                        m_n = null,
                                        a_n = null,
                                        id_analyte = workOrderExamAnalyteFromAnalyte.id_analyte
                                    });
                            }
                            // ------- Obtener el precio de la orden de trabajo de los estudios que se necesitan que se respeten los precios para el NIM.
                            int? id_price = _context.WorkOrder.Find(model.id_work_order).id_price;

                            MethodExam methodExamforExam;
                            // The first method found for an exam serves all of its later analytes.
                            if (methodExamsForExam.Where(a => a.id_exam == exam.id_exam).FirstOrDefault() != null)
                            {
                                methodExamforExam = methodExamsForExam.Where(a => a.id_exam == exam.id_exam).First();
                            }
                            else
                            {
                                // Highest-id method of this exam for the order's price id.
                                int? id_exam_method = await _context.ExamMethods.Where(a => a.id_exam == exam.id_exam && a.id_price == id_price ).OrderByDescending(a => a.id_exam_method).Select(a => a.id_exam_method).FirstOrDefaultAsync();

                                methodExamforExam = await _context.ExamMethods.Include(e => e.AppCodeMethod).ThenInclude(e => e.Method)
                                    .Where(a => a.id_exam == exam.id_exam && a.id_exam_method == id_exam_method).Select(a => new MethodExam()
                                    {
                                        id_method = a.AppCodeMethod.id_method,
                                        id_exam = a.id_exam,
                                        name = a.AppCodeMethod.Method.name
                                    }).FirstOrDefaultAsync();


                                // Only a found method enters the cache.
                                if (methodExamforExam != null)
                                    methodExamsForExam.Add(methodExamforExam);


                            }
                            MethodExam methodExamForAnalyte;
                            // This cache check matches on analyte id alone, while the multi-row
                            // branch also compares id_exam.
                            if (methodExamsForAnalyte.Where(a =>  a.id_analyte == analyte.id_analyte).FirstOrDefault() != null)
                            {
                                methodExamForAnalyte = methodExamsForAnalyte.Where(a => a.id_analyte == analyte.id_analyte).First();
                            }
                            else
                            {

                                // ------- Revisa si el analito actual o el analito evaluado en el ciclo, tiene un metodo que fue buscado por el NIM.
                                int? id_app_code_method = appCodes
                                    .Where(a => a.id_app_code == workOrderExamAnalyteFromAnalyte.id_app_code)
                                    .Select(a => a.id_app_code_method)
                                    .FirstOrDefault();

                                // ------- Si se encontro un metodo, buscar el nombre del metodo. Sino, se buscar el metodo que tiene el examen.
                                if (id_app_code_method != null)
                                    methodExamForAnalyte = await _context.AppCodeMethods.Include(a => a.Method).Where(a => a.id_app_code_method == id_app_code_method && a.deleted_at == null)
                                        .Select(a => new MethodExam()
                                        {
                                            id_method = a.id_method,
                                            id_exam = workOrderExamAnalyteFromAnalyte.id_work_order_exam_analyte,
                                            name = a.Method.name
                                        }).FirstOrDefaultAsync();
                                else
                                    methodExamForAnalyte = null;



                                // Misses are not cached.
                                if (methodExamForAnalyte != null)
                                    methodExamsForAnalyte.Add(methodExamForAnalyte);

                            }

                            // ------- Guardar en la lista ScanState para que el NIM terminara de capturar el examen actual o el examen evaluado en el ciclo, completado.
                            myAnalyteCaptures.Add(
                                new AnalyteCapture()
                                {
                                    id_analyte = analyte.id_analyte,
                                    id_work_order_exam = workOrderExam.id_work_order_exam,
                                    result = workOrderExamAnalyteFromAnalyte.text == null ? "-------" : workOrderExamAnalyteFromAnalyte.text,
                                    visible = analyte.visible,
                                    observation = workOrderExamAnalyteFromAnalyte.comments,
                                    hemolized = hemolized,
                                    interpretative_data = exam.Profile == null ? interpretative_data : null,
                                    id_device = workOrderExamAnalyteFromAnalyte.id_device,
                                    device = workOrderExamAnalyteFromAnalyte.id_device == null ? null : (await _context.Devices.Where(a => a.id_device == workOrderExamAnalyteFromAnalyte.id_device).FirstOrDefaultAsync()).name,
                                    price = workOrderExam.price,
                                    visible_with_zero_price = null,
                                    id_scan_state = existsCollectionDate == true ? ExamsStatus.Completed : workOrderExam.id_exam_status,
                                    idExam = workOrderExamAnalyteFromAnalyte.id_work_order_exam_analyte,
                                    EnableToSial = EnableToSIAL,
                                    loinc = exam.loinc,
                                    requires_membership = exam.requires_membership == null ? false : (bool)exam.requires_membership,
                                    id_analysis_type = exam.id_analysis_type == null ? 1 : (int)exam.id_analysis_type,
                                    id_exam = exam.id_exam,
                                    id_exam_result = workOrderExamResult == null ? null : workOrderExamResult.id_work_order_exam_result,
                                    ViewReportImage = ViewReportImage,
                                    id_device_mobile = id_branch_mobile,
                                    enable_to_resend = existsCollectionDate == true && exam.enable_to_sial == true && workOrderExam.id_exam_status == ExamsStatus.PartialCompleted ? true : false,
                                    buenaCalidad = workOrderExam.buenaCalidad,
                                    recaptura = recaptura,
                                    validated = workOrderExam.validated_at != null ? true : false,
                                    interpretation = interpretation,
                                    sample = workOrderExam.sample,
                                    enable_to_result_report_sign = exam.enable_to_result_report_sign,
                                    enable_to_checksignature = exam.enable_to_checksignature,
                                    visible_in_camera_capture = exam.visible_in_camera_capture,
                                    visible_in_print_report = analyte.visible_in_print_report,
                                    motive_id = workOrder.id_work_order,
                                    draw_code = workOrderExam.draw_code,
                                    exemptsurveillance = exam.exemptsurveillance,
                                    UltraSound = UltraSound,
                                    Xray = Xray,
                                    MRI = MRI,
                                    Mammography = Mammography,
                                    SmearAndCultures = SmearAndCultures,
                                    exam_section = workOrderExamAnalyteFromAnalyte.Analyte != null && workOrderExamAnalyteFromAnalyte.Analyte.AnalyteSection != null ? workOrderExamAnalyteFromAnalyte.Analyte.AnalyteSection.Section.name : null,
                                    exam_method = methodExamForAnalyte != null ? methodExamForAnalyte.name : methodExamforExam?.name,
                                    print_bold_font = analyte.print_bold_font,
                                    print_format_transform = analyte.print_format_transform,
                                    print_italics_font = analyte.print_italics_font,
                                    print_underlined_font = analyte.print_underlined_font
                                });
                        }

                    }
                    // Added whenever the exam has analytes, even if none had a result, in which
                    // case analytes is an empty list. A missing ExamSection gives id 0 and a null
                    // name, and a missing Finding gives order int.MaxValue.
                    examCaptures.Add(new ExamCapture()
                    {
                        id_exam_section = workOrderExam.exam.ExamSection == null ? 0 : workOrderExam.exam.ExamSection.id_exam_section,
                        exam_section = workOrderExam.exam.ExamSection == null ? null : workOrderExam.exam.ExamSection.name,
                        order = workOrderExam.exam.Finding == null ? int.MaxValue : workOrderExam.exam.Finding.order,
                        id_exam = exam.id_exam,
                        analytes = myAnalyteCaptures,
                        bacteria = myBacteriumCaptures
                    });
                }

                // existsAnalytes is reused to mean that the work order exam has an imaging study
                // whose id_study_status is not 13. This check runs whether or not the exam had
                // analytes.
                existsAnalytes = workOrderExamsImagenology.Where(a => a.id_study_status != 13 && a.WorkOrderExamResult.id_work_order_exam == workOrderExam.id_work_order_exam).Count() > 0;

                if (existsAnalytes == true)
                {

                    // Only the first such study is reported; further studies of the same work
                    // order exam are left out.
                    WorkOrderExamImagenology ei = workOrderExamsImagenology.Where(a => a.id_study_status != 13 && a.WorkOrderExamResult.id_work_order_exam == workOrderExam.id_work_order_exam).First();

                    // ------- Guardar en la lista ScanState para que el NIM terminara de capturar el examen actual o el examen evaluado en el ciclo, completado.
                    examCaptures.Add(new ExamCapture()
                    {
                        id_exam = exam.id_exam,
                        analytes = new List<AnalyteCapture>()
                        {
                            new AnalyteCapture()
                            {
                                // The imaging capture uses fixed values: result "1", visible and
                                // interpretation false, price null. verified carries the study's
                                // id_signed, and AnalyteImagenology links the study and its
                                // id_yourself_results.
                                id_work_order_exam = workOrderExam.id_work_order_exam,
                                visible_with_zero_price = null,
                                visible = false,
                                price = null,
                                validated = workOrderExam.validated_at != null ? true : false,
                                interpretation = false,
                                sample = workOrderExam.sample,
                                enable_to_result_report_sign = exam.enable_to_result_report_sign,
                                enable_to_checksignature = exam.enable_to_checksignature,
                                visible_in_camera_capture = exam.visible_in_camera_capture,
                                exemptsurveillance = exam.exemptsurveillance,
                                verified = ei.id_signed,
                                result = "1",
                                observation = ei.observation,
                                AnalyteImagenology = new AnalyteImagenologyCapture()
                                {
                                    id_yourself_results = ei.id_yourself_results,
                                    id_work_order_exam_imagenology = ei.id_work_order_exam_imagenology
                                }
                            }
                        }
                    });
                }

            }

            // Second pass: groups the exam captures by exam once all of them exist.
            foreach (WorkOrderExam workOrderExam in workOrderExams)
            {

                // Uses the same skip rule as the first loop. Each remaining work order exam gets
                // one ProfileCapture with every ExamCapture of its id_exam. If an order lists exam
                // 12 twice, both ProfileCaptures receive all captures built for exam 12.
                if (workOrderExam.id_exam_status == ExamsStatus.Delete)
                    continue;

                // ------- Guardar en una lista llamdad ScanState el examen padre (El examen que el NIM no puede capturar en la unidad movil.).
                profileCaptures.Add(new ProfileCapture()
                {
                    id_exam = workOrderExam.id_exam,
                    exams = examCaptures.Where(a => a.id_exam == workOrderExam.id_exam).ToList(),
                });

            }

            // id_exam_group defaults to 1 when the order has none.
            WorkOrderCaptureModel workOrderCaptureViewModels = new WorkOrderCaptureModel()
            {
                id_work_order = model.id_work_order,
                profiles = profileCaptures,
                client_signature = workOrder.client_signature,
                id_exam_group = workOrder.id_exam_group == null ? 1 : (int)workOrder.id_exam_group
            };

            // The view model only wraps the built model; no other field is set.
            return new CaptureResultViewModel()
            {
                result = workOrderCaptureViewModels,
            };
        }
    }
}
