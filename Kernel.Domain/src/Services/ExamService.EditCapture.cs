/*
 * Builds the edit-capture view of one work order, found by its nim. The order is loaded with its
 * patient, branch and exams, and then each exam that is not deleted is turned into an ExamCapture.
 * Each ExamCapture gets its candidate methods, analyte or imagenology results, bacteria, release
 * state, routing branch and a selected method. Queries covering all of the order's exams run once
 * before the loop and are passed to GetExamsAnalytes, while the result row, imagenology rows,
 * maquila branch and stored method are queried per exam. Exams that belong to a work order profile
 * are grouped into ProfileCapture entries and the rest go to a flat list. Release and
 * double-validation flags carried across the loop decide the returned flags.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Patients;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Throws KernelNotFoundException before any other query when no work order has the given
        /// nim; otherwise it always returns a view, with empty exam and profile lists when the
        /// order has no active exams.
        /// </summary>
        public async Task<CaptureResultViewModel> GetEditCaptura(CaptureFromNimModel model)
        {
            // Patient gender, branch and each exam's Section are loaded eagerly because later code
            // reads work_order.branch.name, exam.exam.Section and patient.Gender.name without
            // further queries. If several orders share the nim, FirstOrDefault takes one with no
            // ordering applied.
            var work_order = await _context.WorkOrder.Include(x => x.patient).ThenInclude(p => p.Gender).Include(x => x.branch).Include(x => x.WorkOrderExams).ThenInclude(we => we.exam).ThenInclude(e => e.Section).Where(x => x.nim == model.nim).FirstOrDefaultAsync();
            if (work_order == null)
            {
                throw new KernelNotFoundException("No se encontro la admisión seleccionada");
            }

            // Doctors are reached through the WorkOrderDoctors join rows, so an order with no
            // doctor rows yields an empty list, not null.
            var listDoctors = await _context.WorkOrderDoctors.Include(x => x.Doctor).Where(x => x.id_work_order == work_order.id_work_order).Select(x => x.Doctor).ToListAsync();
            var sampling_comments = await _context.SamplingsTime.Where(x => x.nim == work_order.nim).Select(x => x.comments).FirstOrDefaultAsync();
            // The ??= turns a missing sampling row or a null comment into an empty string, so the
            // returned comments field is never null.
            var comments = sampling_comments ??= "";
            var work_order_exams = new List<WorkOrderExam>();
            // Exams with deleted_at set are dropped here, and every later step works only on this
            // filtered list; if it is empty the whole per-exam block is skipped.
            work_order_exams.AddRange(work_order.WorkOrderExams.Where(work_order_exam => { return work_order_exam.deleted_at == null; }).ToList());
            var exams_capture = new List<ExamCapture>();

            var profiles_capture = new List<ProfileCapture>();

            // Overwritten for every exam in the loop, so after the loop it holds the state set for
            // the last exam processed; with no exams it stays true.
            var is_release = true;
            // Only ever set to true, never reset, so after the loop it means at least one exam has
            // a release date.
            var show_release_button = false;
            var showReleaseForDoubleValidation = false;
            var doubleValidation = false;
            // Compared below against a fixed host value to switch how exams are routed between
            // branches.
            var url_host = _config["Server:UrlHost"];
            var type_file = "";
            byte[] medical_order = null;
            int? id_branch = null;
            string name_branch = null;

            // Convert.ToBoolean returns false for a missing (null) setting and throws
            // FormatException for text other than true or false in any letter case.
            var hasInterface = Convert.ToBoolean(_config["HTDS:enable_interfaced_imagenology"]);

            showReleaseForDoubleValidation = work_order.results_partial;
            // Looks for a log row of this order with id_estatus 10; it is fetched regardless, but
            // it is used only when partial results are off.
            var workOrderLog = await _context.Work_Order_Logs.Where(x => x.id_work_order == work_order.id_work_order && x.id_estatus == 10).FirstOrDefaultAsync();
            // With partial results off, double validation depends only on that log row; with them
            // on it is decided per exam inside the loop from the configured status list.
            if (!showReleaseForDoubleValidation)
            {
                doubleValidation = workOrderLog != null;
            }

            // Both null and empty names skip the file read, leaving type_file empty and
            // medical_order null.
            if (work_order.medical_order != "" && work_order.medical_order != null)
            {
                // Path.GetExtension keeps the dot, so a stored name "order.pdf" gives ".pdf".
                type_file = Path.GetExtension(work_order.medical_order);
                // The bytes come from Storage/Work_Orders/Medical_Orders/<stored name> and go out
                // unchanged in the medical_order field of the response.
                medical_order = fromFileUtility.getImage(new string[] { "Storage", "Work_Orders", "Medical_Orders", work_order.medical_order });
            }

            if (url_host == "https://branch-portal.example")
            {
                // Branch 1217 is read once here so every exam in the loop can reuse its id and
                // name; if the row is missing, id_branch and name_branch stay null.
                var branch = await _context.Branch.Where(x => x.id_branch == 1217).FirstOrDefaultAsync();
                if (branch != null)
                {
                    id_branch = branch.id_branch;
                    name_branch = branch.name;
                }
            }

            if (work_order_exams.Count > 0)
            {
                
                // Exam ids of the active exams; they filter the analyte and profile queries below.
                var ids_examns = work_order_exams.Select(x => { return x.id_exam; }).ToList();
                // One query fetches the analytes of all the order's exams, ordered by position,
                // with their reference, type, precoded text, free text, number ranges, units,
                // complex compute and info. The full list is passed to GetExamsAnalytes for each
                // exam.
                var analytes = await _context.Analytes.OrderBy(a => a.position).Where(a => ids_examns.Contains(a.id_exam)).Include(a => a.AnalyteGroup).Include(a => a.AnalyteReference).ThenInclude(ar => ar.Exam).Include(a => a.AnalyteReference).ThenInclude(ar => ar.TypeAnalyte).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalytePrecodedText).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalytePrecodedText).ThenInclude(rap => rap.TypePrecodedText).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalyteFreeText).ThenInclude(raf => raf.Unit).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalyteNumber).ThenInclude(ran => ran.Unit).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalyteNumber).ThenInclude(ran => ran.UnitTo).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalyteNumber).ThenInclude(ran => ran.AnalyteRange).ThenInclude(rarg => rarg.TypePrecodedText).Include(a => a.AnalyteReference).ThenInclude(ar => ar.AnalyteGroup).Include(a => a.TypeAnalyte).Include(a => a.AnalytePrecodedText).ThenInclude(ap => ap.TypePrecodedText).Include(a => a.AnalyteFreeText).ThenInclude(af => af.Unit).Include(a => a.AnalyteNumber).ThenInclude(an => an.Unit).Include(a => a.AnalyteNumber).ThenInclude(an => an.UnitTo).Include(a => a.AnalyteNumber).ThenInclude(an => an.AnalyteRange).ThenInclude(arg => arg.TypePrecodedText).Include(a => a.ComplexAnalyteCompute).Include(a => a.InfoAnalyte).ToListAsync();
                var id_work_order_exams = work_order_exams.Select(x => { return x.id_work_order_exam; }).ToList();

                // Captured analyte values of all the order's exams, with capturing and validating
                // users, newest id first.
                var work_order_exams_analytes = await _context.WorkOrderExamAnalyte.Include(x => x.User).Include(x => x.UserValidation).Include(x => x.WorkOrderExamResult).ThenInclude(wr => wr.Exam).Where(x => id_work_order_exams.Contains(x.WorkOrderExamResult.id_work_order_exam)).OrderByDescending(x => x.id_work_order_exam_analyte).ToListAsync();
                // Result rows of all active exams in the order, passed whole to GetExamsAnalytes.
                var ids_file_results = await _context.WorkOrderExamResult.Where(x => id_work_order_exams.Contains(x.id_work_order_exam)).ToListAsync();
                // Only analytes that have an AnalyteReference contribute an info analyte id; the
                // app codes tied to those ids are read next.
                var ids_info_analytes = analytes.Where(x => x.AnalyteReference != null).Select(x => x.AnalyteReference.id_info_analyte).ToList();
                var infoAnalytes = await _context.AppCodes.Where(x => ids_info_analytes.Contains(x.id_info_analyte)).ToListAsync();
                var ids_app_codes = infoAnalytes.Select(x => { return x.id_app_code; }).ToList();
                // App code methods are kept when their app code has neither brand nor machine
                // model, or when its machine model has status true. Each is projected into a
                // MethodExam carrying the machine model name.
                var appCodesMethods = await _context.AppCodeMethods.Where(x => ids_app_codes.Contains(x.id_app_code) && ((x.AppCode.id_brand == null && x.AppCode.id_machine_model == null) || x.AppCode.MachineModel.status == true))
                .Include(x => x.Method).Include(x => x.AppCode).ThenInclude(ap => ap.MachineModel)
                .Select(x => new MethodExam()
                {
                    id_app_code = x.id_app_code,
                    id_exam_method = x.id_app_code_method,
                    name = x.Method.name,
                    code = x.Method.code,
                    id_method = x.id_method,
                    name_machine = x.AppCode.MachineModel.model
                }).ToListAsync();

                // Exam ids of analytes whose reference points to an exam; their ExamMethods are
                // projected with name_machine set to an empty string.
                var ids_exams = analytes.Where(x => x.AnalyteReference != null && x.AnalyteReference.Exam != null).Select(x => x.id_exam).ToList();
                var exams_methods = await _context.ExamMethods.Where(x => ids_exams.Contains(x.id_exam)).Select(x => new MethodExam()
                {
                    id_exam = x.id_exam,
                    id_method = (int)x.id_method,
                    code = x.code,
                    name = x.name,
                    id_exam_method = x.id_exam_method,
                    name_machine = "",
                }).ToListAsync();
                // Profile exam rows for all exam ids, used later only to copy position_print onto
                // exams that belong to a profile.
                var profilesExam = await _context.ProfileExams.Where(x => ids_examns.Contains(x.id_exam)).ToListAsync();
                // Each iteration builds one ExamCapture and ends by appending it either to a
                // ProfileCapture or to exams_capture.
                foreach (var exam in work_order_exams)
                {
                    var exam_capture = new ExamCapture();
                    var methods = new List<MethodExam>();
                    // Candidate methods come from GetExamsAnalytesMethods for this exam; the
                    // method selection below picks from this list.
                    methods = await GetExamsAnalytesMethods(exam.id_exam, exam.exam.is_simple);
                    exam_capture.id_work_order_exam = exam.id_work_order_exam;
                    exam_capture.id_exam = exam.id_exam;
                    exam_capture.methods = methods;
                    exam_capture.id_app_code_method_default = exam.exam.id_app_code_method_default;
                    exam_capture.name = exam.exam.name;
                    exam_capture.id_section = exam.exam.id_section;
                    exam_capture.abbreviation = exam.exam.abbreviation;
                    // Reads the Section loaded with the work order, so no query runs here.
                    exam_capture.name_section = exam.exam.Section.name;
                    exam_capture.is_imagenology = exam.exam.Section.is_imagenology;
                    exam_capture.is_micro = exam.exam.Section.is_micro;
                    // A null use_antibiogram is sent as false.
                    exam_capture.use_antibiogram = exam.exam.use_antibiogram ?? false;
                    // Empty defaults so the capture carries an analyte list and an imagenology
                    // object even when neither branch below fills them.
                    exam_capture.analytes = new List<AnalyteCapture>();
                    exam_capture.imagenology = new ImagenologyCapture();
                    exam_capture.id_mic_detail_sample = exam.id_mic_detail_sample;
                    exam_capture.id_estatus_exam = exam.id_estatus_exam;
                    exam_capture.is_send3 = exam.is_send3;
                    exam_capture.refused_check_specimen = exam.refused_check_specimen;
                    // Result row for this exam, matched on both the work order exam id and the
                    // exam id, with the releasing user.
                    var work_order_exam_result = await _context.WorkOrderExamResult.Include(x => x.User).FirstOrDefaultAsync(x => x.id_work_order_exam == exam.id_work_order_exam && x.id_exam == exam.id_exam);
                    exam_capture.isRelease = false;
                    // An exam counts as released only when a result row exists and has a
                    // release_date; a row without a date and a missing row both give false.
                    if (work_order_exam_result != null && work_order_exam_result.release_date != null)
                    {

                        is_release = true;
                        show_release_button = true;
                    }
                    else
                    {
                        if (work_order_exam_result != null && work_order_exam_result.release_date == null)
                        {
                            is_release = false;
                        }
                        else
                        {
                            is_release = false;
                        }
                    }

                    if (is_release)
                    {
                        // The cast cannot fail here because is_release is only true at this point
                        // when release_date was non-null. The 12-hour format turns 14:30 into
                        // "02:30 PM" after the day-first date.
                        var fecha = (DateTime)work_order_exam_result.release_date;
                        exam_capture.isRelease = true;
                        exam_capture.release_date = fecha.ToString("dd/MM/yyyy hh:mm tt");
                        exam_capture.User = work_order_exam_result.User;
                    }
                    // The configured status list is split on commas and each entry is compared
                    // as a whole. Any matching exam
                    // turns double validation on for the whole order.
                    if (showReleaseForDoubleValidation && _config["Release_status:ids_release_status"].Split(',').Where(x => x.Trim() == exam.id_estatus_exam.ToString()).FirstOrDefault() != null)
                    {
                        // Entries are trimmed before the compare, so a list "4, 7" matches status
                        // 4 or 7. The flag is never reset, so it stays on for the rest of the
                        // loop.
                        doubleValidation = true;
                    }
                    //Obtenemos el documento de imagenologia
                    if (!hasInterface && exam_capture.is_imagenology == true)
                    {
                        // Taken only when interfaced imagenology is off and the exam's section is
                        // imagenology; the capture starts as required and not captured.
                        var imagenology = new ImagenologyCapture();

                        imagenology.required = true;
                        imagenology.isCaptured = false;

                        // Imagenology rows of this work order exam, newest id first, with
                        // capturing and validating users.
                        var imagenologies = await _context.WorkOrderExamImagenology.Include(x => x.User).Include(x => x.UserValidation)
                        .OrderByDescending(x => x.id_work_order_exam_imagenology)
                        .Include(x => x.WorkOrderExamResult).Where(x => x.WorkOrderExamResult.id_work_order_exam == exam.id_work_order_exam)
                        .ToListAsync();

                        // With no rows, the default ImagenologyCapture set earlier is kept and
                        // this object is discarded.
                        if (imagenologies.Count > 0)
                        {
                            // Because the rows are newest first, the capture shows the user and
                            // document of the latest row.
                            var capture = imagenologies.Select(x => new ExamImagenologyCapture()
                            {
                                id_user = x.id_user,
                                name_document = x.document
                            }).FirstOrDefault();

                            if (capture != null)
                            {
                                // The newest row that has a validating user. It is null when no
                                // row was validated, and its date is null when date_validation is
                                // missing.
                                var userValidate = imagenologies.OrderByDescending(x => x.id_work_order_exam_imagenology).Where(x => x.id_user_validation != null).Select(x => new UserCaptureImagenology()
                                {
                                    id_work_order_exam_imagenology = x.id_work_order_exam_imagenology,
                                    username = x.UserValidation.username,
                                    full_name = x.UserValidation.name + " " + x.UserValidation.paternal_surname + " " + x.UserValidation.maternal_surname,
                                    date_capture = x.date_validation.HasValue ? x.date_validation.Value.ToString("dd/MM/yyyy hh:mm tt") : null,
                                    result_capture = x.document
                                }).FirstOrDefault();
                                // Every capture row, newest first, with the full name built as
                                // name, paternal and maternal surname joined by spaces, e.g. "A B
                                // C".
                                var usersCapture = (imagenologies.Select(x => new UserCaptureImagenology()
                                {
                                    id_work_order_exam_imagenology = x.id_work_order_exam_imagenology,
                                    username = x.User.username,
                                    full_name = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                                    date_capture = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                                    result_capture = x.document
                                })).ToList();

                                imagenology.isCaptured = true;
                                imagenology.capture = capture;
                                imagenology.userValidate = userValidate != null ? userValidate : null;
                                imagenology.usersCapture = usersCapture;
                            }

                            exam_capture.imagenology = imagenology;
                        }
                    }
                    else
                    {
                        // Reached either when interfacing is on or when the exam is not
                        // imagenology; imagenology exams with interfacing on get neither analytes
                        // nor a document.
                        if (!exam_capture.is_imagenology)
                        {
                            var analytesCapture = new List<AnalyteCapture>();
                            // The preloaded lists are handed over so analytes for this exam are
                            // built from them; exam_capture itself is passed too, and the method
                            // selection below only fills method_selected if it is still null
                            // afterwards.
                            analytesCapture = await GetExamsAnalytes(exam.id_exam, exam.id_work_order_exam, exam.exam.is_simple, exam_capture, analytes, work_order_exams_analytes, ids_file_results, infoAnalytes, appCodesMethods, exams_methods);
                            exam_capture.analytes = analytesCapture;
                        }
                    }
                    //Obtenemos los antibioticos capturados
                    if (work_order_exam_result != null && exam_capture.is_micro == true)
                    {
                        // Bacteria are loaded only for micro-section exams that already have a
                        // result row, using that row's id and its antibiogram value.
                        var bacteriumsCapture = new List<BacteriumCapture>();
                        bacteriumsCapture = await GetWorkOrderExamResultAsync(work_order_exam_result.id_work_order_exam_result, work_order_exam_result.antibiogram);
                        exam_capture.bacteriums = bacteriumsCapture;
                    }
                    /***Obtenemos el catalogo de sucursales a las que se puede maquilar */
                    if (url_host == "https://branch-portal.example" && work_order.id_branch != 1217)
                    {
                        // With the fixed host and an order from any branch other than 1217, every
                        // exam is routed to the branch read before the loop, and the origin stays
                        // the order's branch.
                        exam_capture.is_internal_maquila = true;
                        exam_capture.id_branch = id_branch.Value;
                        exam_capture.name_branch = name_branch;
                        exam_capture.id_branch_origin = work_order.id_branch;
                    }
                    else
                    {
                        /*Obtenemos las sucursales de maquilado interno si es que tiene */
                        var examBranchMaquila = await _context.ExamBranchesMaquila.Where(x => x.id_branch_origin == work_order.id_branch && x.id_exam == exam.id_exam).Include(x => x.BranchDestination).FirstOrDefaultAsync();
                        // The first maquila row for the order's branch and this exam decides the
                        // destination branch, named through the eagerly loaded BranchDestination.
                        if (examBranchMaquila != null)
                        {
                            exam_capture.is_internal_maquila = true;
                            exam_capture.id_branch = examBranchMaquila.id_branch_destination;
                            exam_capture.name_branch = examBranchMaquila.BranchDestination.name;
                            exam_capture.id_branch_origin = work_order.id_branch;
                        }
                        else
                        {
                            // Without a maquila row the exam stays in the order's own branch,
                            // using the branch loaded with the work order.
                            exam_capture.is_internal_maquila = false;
                            exam_capture.id_branch = work_order.id_branch;
                            exam_capture.name_branch = work_order.branch.name;
                            exam_capture.id_branch_origin = work_order.id_branch;
                        }
                    }


                    /**Si el examen tiene paquete/profile lo integramos en el arreglo de paquetes */
                    if (exam.id_work_order_profile != null)
                    {
                        // Exams of the same work order profile share one ProfileCapture: the first
                        // exam creates it in the else branch below, and later exams find it here
                        // and are appended.
                        var valid_exist_profile = profiles_capture.Find(profile => profile.id_work_order_profile == exam.id_work_order_profile);
                        if (valid_exist_profile != null)
                        {
                            // Only curve profiles with a non-empty curves value are handled; when
                            // several exams of the profile carry curves, the last one processed
                            // sets the profile's curves.
                            if (valid_exist_profile.is_curve && exam.curves != "" && exam.curves != null)
                            {
                                var curves = JsonConvert.DeserializeObject<List<CurveViewModel>>(exam.curves);
                                valid_exist_profile.curves = curves;
                                var analytesCapture = new List<AnalyteCapture>();
                                // GetAnalytesFromCurve receives the analytes built so far and its
                                // result replaces them, so curve exams end up with the curve-based
                                // list.
                                analytesCapture = await GetAnalytesFromCurve(exam.id_exam, exam.id_work_order_exam, exam.exam.is_simple, curves, exam_capture, exam_capture.analytes);
                                exam_capture.analytes = analytesCapture;
                            }
                            // Method selection starts from the exam's stored id_exam_method. If
                            // that ExamMethods row has an app code method whose id_method is among
                            // the candidates, the app code method id is stored. Otherwise a
                            // candidate with the same exam id is used. Without an app code, a
                            // candidate matching the row's id_method is tried first, then one with
                            // the same exam id, then the first candidate.
                            if (exam_capture.method_selected == null)
                            {

                                // A null id_exam_method matches no row, which leads to the
                                // first-candidate branch further down.
                                var examMethod = await _context.ExamMethods.Where(em => em.id_exam_method == exam.id_exam_method).FirstOrDefaultAsync();

                                if (examMethod != null)
                                {

                                    var appCode = await _context.AppCodeMethods.Where(em => em.id_app_code_method == examMethod.id_app_code_method).FirstOrDefaultAsync();
                                    if (appCode != null)
                                    {
                                        if (exam_capture.methods.Where(m => m.id_method == appCode.id_method).FirstOrDefault() != null)
                                        {
                                            // The match is checked on id_method, but the value
                                            // stored is the app code method id, while every other
                                            // branch stores a candidate's id_exam_method.
                                            exam_capture.method_selected = appCode.id_app_code_method;
                                        }
                                        else
                                        {
                                            // Falls back to a candidate belonging to this same
                                            // exam; if none exists, method_selected stays null
                                            // here and the check after this block fills it.
                                            var method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                            if (method != null)
                                            {
                                                exam_capture.method_selected = method.id_exam_method;
                                            }
                                        }
                                    }
                                    else if (examMethod.id_method != null)
                                    {
                                        // Used only when the exam method has no app code method
                                        // row and does name an id_method.
                                        var method = exam_capture.methods.Where(x => x.id_method == examMethod.id_method).FirstOrDefault();
                                        if (method != null)
                                        {
                                            exam_capture.method_selected = method.id_exam_method;
                                        }
                                        else
                                        {
                                            if (!exam_capture.is_imagenology)
                                            {
                                                method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                                if (method != null)
                                                {
                                                    exam_capture.method_selected = method.id_exam_method;
                                                }
                                                else
                                                {
                                                    // Last resort for non-imagenology exams: the first
                                                    // candidate method.
                                                    var methodStandart = exam_capture.methods.FirstOrDefault();
                                                    exam_capture.method_selected = methodStandart.id_exam_method;
                                                }

                                            }
                                        }
                                    }

                                    Console.WriteLine(exam_capture.id_exam);
                                }
                                else
                                {
                                    if (!exam_capture.is_imagenology)
                                    {
                                        // Without a stored exam method row, non-imagenology exams
                                        // take the first candidate directly.
                                        var method = exam_capture.methods.FirstOrDefault();
                                        exam_capture.method_selected = method.id_exam_method;
                                    }
                                }
                            }
                            // Final fallback after the chain above, again only for non-imagenology
                            // exams.
                            if (exam_capture.method_selected == null && !exam_capture.is_imagenology)
                            {
                                var method = exam_capture.methods.FirstOrDefault();
                                exam_capture.method_selected = method.id_exam_method;
                            }

                            // The first profile exam row with this exam id supplies
                            // position_print, which later orders exams inside the profile; without
                            // a row the default value stays.
                            var workOrderExamProfile = profilesExam.Where(workProfile => { return workProfile.id_exam == exam.id_exam; }).FirstOrDefault();
                            if (workOrderExamProfile != null)
                            {
                                exam_capture.position_print = workOrderExamProfile.position_print;
                            }
                            valid_exist_profile.exams.Add(exam_capture);
                        }
                        else
                        {
                            // First exam seen for this profile: the profile header is loaded with
                            // an empty exam list and no curves. When no row is found, this exam is
                            // not added to any list.
                            var work_order_profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == exam.id_work_order_profile).Include(x => x.profile).Select(x => new ProfileCapture
                            {
                                id_work_order_profile = x.id_work_order_profile,
                                id_profile = x.id_profile,
                                name = x.profile.name,
                                exams = new List<ExamCapture>(),
                                curves = null,
                                is_curve = x.profile.is_curve
                            }).FirstOrDefaultAsync();
                            // position_print is copied before checking whether the profile row
                            // exists, in the same way as on the existing-profile path.
                            var workOrderExamProfile = profilesExam.Where(workProfile => { return workProfile.id_exam == exam.id_exam; }).FirstOrDefault();

                            if (workOrderExamProfile != null)
                            {
                                exam_capture.position_print = workOrderExamProfile.position_print;
                            }
                            if (work_order_profile != null)
                            {
                                // Same curve handling as for an existing profile, applied to the
                                // newly built profile before it is stored.
                                if (work_order_profile.is_curve && exam.curves != "" && exam.curves != null)
                                {
                                    var curves = JsonConvert.DeserializeObject<List<CurveViewModel>>(exam.curves);
                                    work_order_profile.curves = curves;
                                    var analytesCapture = new List<AnalyteCapture>();
                                    analytesCapture = await GetAnalytesFromCurve(exam.id_exam, exam.id_work_order_exam, exam.exam.is_simple, curves, exam_capture, exam_capture.analytes);
                                    exam_capture.analytes = analytesCapture;

                                }
                                // Same selection chain as for an existing profile, except that
                                // without a stored exam method row the first candidate is taken
                                // only when the list is not empty.
                                if (exam_capture.method_selected == null)
                                {
                                    var examMethod = await _context.ExamMethods.Where(em => em.id_exam_method == exam.id_exam_method).FirstOrDefaultAsync();

                                    if (examMethod != null)
                                    {

                                        var appCode = await _context.AppCodeMethods.Where(em => em.id_app_code_method == examMethod.id_app_code_method).FirstOrDefaultAsync();
                                        if (appCode != null)
                                        {
                                            if (exam_capture.methods.Where(me => me.id_method == appCode.id_method).FirstOrDefault() != null)
                                            {
                                                exam_capture.method_selected = appCode.id_app_code_method;
                                            }
                                            else
                                            {
                                                if (!exam_capture.is_imagenology)
                                                {
                                                    var method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                                    if (method != null)
                                                    {
                                                        exam_capture.method_selected = method.id_exam_method;
                                                    }
                                                }

                                            }
                                        }
                                        else if (examMethod.id_method != null)
                                        {
                                            var method = exam_capture.methods.Where(x => x.id_method == examMethod.id_method).FirstOrDefault();
                                            if (method != null)
                                            {
                                                exam_capture.method_selected = method.id_exam_method;
                                            }
                                            else
                                            {

                                                if (!exam_capture.is_imagenology)
                                                {
                                                    method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                                    if (method != null)
                                                    {
                                                        exam_capture.method_selected = method.id_exam_method;
                                                    }
                                                    else
                                                    {
                                                        var methodStandart = exam_capture.methods.FirstOrDefault();
                                                        exam_capture.method_selected = methodStandart.id_exam_method;
                                                    }

                                                }

                                            }



                                        }

                                        Console.WriteLine(exam_capture.id_exam);
                                    }
                                    else
                                    {
                                        var method = exam_capture.methods.FirstOrDefault();
                                        if (method != null)
                                        {
                                            exam_capture.method_selected = method.id_exam_method;
                                        }
                                    }
                                }
                                // Final fallback for non-imagenology exams before the exam is
                                // attached to the new profile.
                                if (exam_capture.method_selected == null && !exam_capture.is_imagenology)
                                {
                                    var method = exam_capture.methods.FirstOrDefault();
                                    exam_capture.method_selected = method.id_exam_method;
                                }
                                // The profile is added to profiles_capture only now, so the next
                                // exam with the same id_work_order_profile finds it through Find
                                // above.
                                work_order_profile.exams.Add(exam_capture);
                                profiles_capture.Add(work_order_profile);
                            }

                        }
                    }
                    else
                    {
                        /**Si no tiene integramos el examen en el arreglo de examenes */
                        if (exam_capture.method_selected == null)
                        {
                            // Exams without a profile go through the same selection chain: stored
                            // exam method, then its app code method, then a matching id_method,
                            // then a candidate with the same exam id, then the first candidate.
                            var examMethod = await _context.ExamMethods.Where(em => em.id_exam_method == exam.id_exam_method).FirstOrDefaultAsync();
                            if (examMethod != null)
                            {
                                var appCode = await _context.AppCodeMethods.Where(em => em.id_app_code_method == examMethod.id_app_code_method).FirstOrDefaultAsync();
                                if (appCode != null)
                                {
                                    if (exam_capture.methods.Where(x => x.id_method == appCode.id_method).FirstOrDefault() != null)
                                    {
                                        exam_capture.method_selected = appCode.id_app_code_method;
                                    }
                                    else
                                    {
                                        if (!exam_capture.is_imagenology)
                                        {
                                            var method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                            if (method != null)
                                            {
                                                exam_capture.method_selected = method.id_exam_method;
                                            }
                                        }
                                    }
                                }
                                else if (examMethod.id_method != null)
                                {
                                    // Reached when the exam method row has no app code method but
                                    // names an id_method; a candidate with that id_method wins.
                                    var method = exam_capture.methods.Where(x => x.id_method == examMethod.id_method).FirstOrDefault();
                                    if (method != null)
                                    {
                                        exam_capture.method_selected = method.id_exam_method;
                                    }
                                    else
                                    {

                                        if (!exam_capture.is_imagenology)
                                        {
                                            method = exam_capture.methods.Where(x => x.id_exam == exam_capture.id_exam).FirstOrDefault();
                                            if (method != null)
                                            {
                                                exam_capture.method_selected = method.id_exam_method;
                                            }
                                            else
                                            {
                                                method = exam_capture.methods.FirstOrDefault();
                                                exam_capture.method_selected = method.id_exam_method;
                                            }
                                        }

                                    }


                                }
                                Console.WriteLine(exam_capture.id_exam);
                            }
                            else
                            {
                                // Without a stored exam method row, non-imagenology exams take the
                                // first candidate.
                                if (!exam_capture.is_imagenology)
                                {
                                    var method = exam_capture.methods.FirstOrDefault();
                                    exam_capture.method_selected = method.id_exam_method;
                                }
                            }
                        }
                        // Checks for null before using the first candidate, so an exam with no
                        // candidate methods keeps method_selected null.
                        if (exam_capture.method_selected == null)
                        {
                            var method = exam_capture.methods.FirstOrDefault();
                            if (method != null)
                            {
                                exam_capture.method_selected = method.id_exam_method;
                            }
                        }
                        // Standalone exams keep the order in which the work order's exams were
                        // loaded.
                        exams_capture.Add(exam_capture);
                    }
                }
            }
            // Profiles are rebuilt only to sort their exams by position_print ascending; OrderBy
            // is stable, so exams with equal positions keep their loop order, and positions 2 and
            // 1 put the exam with 1 first.
            profiles_capture = profiles_capture.Select(profile => new ProfileCapture
            {
                id_work_order_profile = profile.id_work_order_profile,
                id_profile = profile.id_profile,
                name = profile.name,
                is_curve = profile.is_curve,
                exams = profile.exams.OrderBy(exam => exam.position_print).ToList(),
                curves = profile.curves
            }).ToList();
            // is_released uses show_release_button (any exam released) when partial results are
            // on, and otherwise the value left by the last exam. A null comments_print_result
            // becomes an empty string, and patient is null when the order has no id_patient.
            return new CaptureResultViewModel()
            {
                id_work_order = work_order.id_work_order,
                listDoctors = listDoctors,
                send_doctor = work_order.send_doctor,
                exams = exams_capture,
                profiles = profiles_capture,
                observations = work_order.observations,
                comments_print_result = work_order.comments_print_result == null ? "" : work_order.comments_print_result,
                is_released = showReleaseForDoubleValidation ? show_release_button : is_release,
                results_partial = work_order.results_partial,
                nim = work_order.nim,
                comments = comments,
                doble_validacion = doubleValidation,
                patient = work_order.id_patient == null ? null : new PatientViewModel()
                {
                    id_patient = (int)work_order.id_patient,
                    id_gender = work_order.patient.id_gender ?? 0,
                    paternal_surname = work_order.patient.paternal_surname,
                    maternal_surname = work_order.patient.maternal_surname,
                    name = work_order.patient.name,
                    birthday = work_order.patient.birthday.Date.ToString("MM/dd/yyyy"),
                    curp = work_order.patient.curp,
                    cp_patient = work_order.patient.cp,
                    phone = work_order.patient.phone,
                    name_gender = work_order.patient.Gender.name.ToUpper(),
                    email = work_order.patient.email,
                },
                type_file = type_file,
                medical_order = medical_order,
                paid = work_order.paid
            };
        }
    }
}
