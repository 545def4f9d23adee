/*
 * Builds the data for printing the results of one work order. It loads the order's non-canceled
 * exams that are in a printable status, keeps the ones the caller selected, and turns each exam
 * with a released result into a print entry. Exams that belong to a work-order profile are grouped
 * into one ExamCapturePrint per profile instance in a dictionary, and each standalone exam becomes
 * its own ExamCapturePrint in a list. Each entry is filled from GetAnalytePrint or
 * CreateResultImagenology, then from the antibiogram JSON, LoadDataPrintMicro and
 * GetGlobalReferenceValue. Reading also writes data: a released result that has no first print
 * time gets one and is saved, and when is_printed is set a log row may be written for each exam.
 */
using ClosedXML.Excel;
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Returns the profile groups, the standalone exams and the first print time as text.
        /// ListExams narrows the exams only when it has entries; null or empty means every exam
        /// that passes the query is used. ban only matters when is_printed is true: 1 and 2 choose
        /// which log transaction is written, and any other value writes none. patient_birthday,
        /// id_gender and id_patient are handed on unchanged to GetAnalytePrint.
        /// </summary>
        public async Task<ListTestPrintResults> GetListCapturesPrintNew(int id_work_order, int id_patient, DateTime patient_birthday, int id_gender, bool is_printed, int ban, List<ListExamPrintView> ListExams) 
        {
            ListTestPrintResults lstPrintResultTest = new ListTestPrintResults();
            // Keyed by id_work_order_profile, not by profile id, so two instances of the same
            // profile in one order stay separate groups. Each value collects its exams in
            // individualExams.
            Dictionary<int, ExamCapturePrint> ListProfiles = new Dictionary<int, ExamCapturePrint>();
            List<ExamCapturePrint> ListCaptures = new List<ExamCapturePrint>();
            List<string> ListImaaginingDocuments = new List<string>();
            // Holds the formatted first print time of the first exam, in id order, that has a
            // released result. Later exams do not overwrite it, and it stays empty when no exam
            // has a released result.
            string firstImpresion = "";
            // These are comma-separated status ids from configuration. Each entry is compared as
            // text with id_estatus_exam.ToString(), so an entry matches only when it is written
            // exactly as the number: "4" matches status 4 but " 4" does not.
            string[] ids_release_status = this._config["Release_status:ids_release_status"].Split(",");
            List<string> listIdsStatusPrintPreview = ids_release_status.ToList();
            // Loads exams in ascending id_work_order_exam order, which fixes the order of
            // standalone entries and of exams inside each profile group. With is_printed true only
            // the configured statuses pass; with is_printed false status 6 is accepted as well.
            // The includes load the method, section, specimen and profile data that the branches
            // below read.
            var listExams =  await _context.WorkOrderExam
                .Include(x => x.examMethod)
                .Include(x => x.exam)
                .ThenInclude(x => x.Section)
                .Include(x => x.exam)
                .ThenInclude(x => x.Specimen)
                .Include(x => x.workOrderProfile)
                .ThenInclude(x => x.profile)
                .OrderBy(x => x.id_work_order_exam)
                .Where(x => x.id_work_order == id_work_order &&  x.is_canceled  == false &&
                (is_printed ? listIdsStatusPrintPreview.Contains(x.id_estatus_exam.ToString()) == true
                : (x.id_estatus_exam == 6 
                || listIdsStatusPrintPreview.Contains(x.id_estatus_exam.ToString()) == true)
                )).ToListAsync();
            // Each exam goes through the same steps in turn: the selection filter, the optional
            // log, and then a print entry only if it has a released result.
            foreach (var _test in listExams) {
                // The selection filter runs only when the caller sent a non-empty list, and
                // decides for each exam whether to skip it.
                if (ListExams != null && ListExams.Count > 0) {
                    if (_test.id_work_order_profile != null) 
                    {
                        // The caller's list must contain this id_exam. Otherwise the exam is
                        // skipped. A matching exam is skipped
                        // unless one of its entries belongs to this same profile instance.
                        if((ListExams.Where(x => x.id_exam ==_test.id_exam).FirstOrDefault()?.listExam.FindAll(x => x.id_work_order_profile == _test.id_work_order_profile).ToList().Count ?? 0) == 0)
                            continue;
                    }
                    else 
                    {
                        // A standalone exam passes only if a top-level entry has the same id_exam
                        // and no work-order profile. An entry that carries a profile id does not
                        // select the standalone exam.
                        if(ListExams.FindAll(x => x.id_exam == _test.id_exam && x.id_work_order_profile == null).ToList().Count == 0)
                            continue;
                    }
                }

                // Logging happens before the released-result check, so a selected exam is logged
                // even when it has no released result and is then left out of the output.
                if(is_printed == true) { 
                    // ban 1 logs a print preview and ban 2 logs a return to worksheet. Both record
                    // WORKSHEET_GENERATED together with this exam's work-order exam, exam and
                    // method ids.
                    if (ban == 1)
                    {
                        //generar logs
                        await _examService.UpdateLogs((int)TransactionLogs.PrintPreview, _test.id_work_order_exam,id_work_order,
                                 (int)WorkOrderExamStatus.WORKSHEET_GENERATED, _test.id_exam,"N/A", _test.id_exam_method,0,0);
                    }
                    else if (ban == 2)
                    {
                        //generar logs
                        await _examService.UpdateLogs((int)TransactionLogs.RegreseToWorkSheet, _test.id_work_order_exam, id_work_order,
                                 (int)WorkOrderExamStatus.WORKSHEET_GENERATED, _test.id_exam, "N/A", _test.id_exam_method, 0, 0);
                    }
                }
                // A fresh entry is made for each exam. It is used only when a new profile group or
                // a standalone entry is created.
                var _profile = new ExamCapturePrint();
                // Despite its name, this ends up holding the id of the user who released the
                // result, or 0 when that user row is not found. It is stored as id_release_user
                // and compared for later exams in the same group.
                var id_profile = 0;
                string release_user = "";
                string valid_user = "";
                List<ListGlobalReferenceValue> ListGlobalReferenceValues = new List<ListGlobalReferenceValue>();
                // Only a result with both release_date and id_user set counts as released. Without
                // one, the exam gets no print entry at all and the loop moves on.
                var _workOrderExamResult = await _context.WorkOrderExamResult.Where(w => w.id_work_order_exam == _test.id_work_order_exam && w.id_exam == _test.id_exam
                    && w.release_date != null && w.id_user != null).FirstOrDefaultAsync();
                if (_workOrderExamResult != null) 
                {
                    var user = await _context.Users.Where(x => x.id_user == _workOrderExamResult.id_user).FirstOrDefaultAsync();
                    if (user != null)
                    {
                        id_profile = (int)_workOrderExamResult.id_user;
                        // The full name joins the name and both surnames with single spaces, and a
                        // null part becomes empty. For example, name "A", paternal "B" and
                        // maternal null give "A B " with a trailing space.
                        release_user = user.name + " " + user.paternal_surname + " " + user.maternal_surname;
                    }
                                        
                    // The validating user is looked up for each exam, even when the releasing user
                    // row was not found.
                    valid_user = await GetUserValidateExam(_test.id_work_order, _test.id_work_order_exam);
                    // The first print time is written once per result and saved at once, so later
                    // calls read the stored value instead of the current time. This happens for
                    // previews too, because it does not depend on is_printed.
                    if (_workOrderExamResult.first_impresion == null)
                    {
                        _workOrderExamResult.first_impresion = DateTime.Now;
                        await _context.SaveChangesAsync();
                        // The format uses a 12-hour clock with an AM/PM marker, so a time of 14:05
                        // shows as "02:05 PM" after the dd/MM/yyyy date.
                        firstImpresion = (firstImpresion == "") 
                            ? DateTime.Now.ToString("dd/MM/yyyy hh:mm tt") : firstImpresion;
                    }
                    else
                        firstImpresion = (firstImpresion == "") 
                            ? _workOrderExamResult.first_impresion.Value.ToString("dd/MM/yyyy hh:mm tt") : firstImpresion;
                    // Profile exams go into ListProfiles, and exams without a work-order profile
                    // become standalone entries in ListCaptures.
                    if (_test.id_work_order_profile != null)
                    {
                        // The ProfileExams row for this profile and exam supplies position_print.
                        // Without such a row the exam gets position 1.
                        var objProfile =  await _context.ProfileExams.Where(x => x.id_profile == _test.workOrderProfile.id_profile && x.id_exam == _test.id_exam).FirstOrDefaultAsync();
                        // When the dictionary is empty, the outer else below runs and builds the
                        // first group the same way as the not-found case.
                        if (ListProfiles.Count > 0)
                        {
                            // A later exam of a group that already exists is appended to that
                            // group's individualExams. The group header keeps the releasing and
                            // validating user of its first exam.
                            if (ListProfiles.ContainsKey((int)_test.id_work_order_profile))
                            {
                                ExamCapturePrint _profileN = ListProfiles[(int)_test.id_work_order_profile];
                                List<IndividualExam> IndividualExams = _profileN.individualExams;
                                IndividualExam _indExam = new IndividualExam();
                                _indExam.id_exam = _test.id_exam;
                                _indExam.name = _test.exam.name;
                                _indExam.method = _test.examMethod == null ? "" : _test.examMethod.name;
                                _indExam.name_specimen = _test.exam.Specimen != null ? _test.exam.Specimen.name : "";
                                _indExam.is_simple = _test.exam.is_simple;
                                _indExam.enable_config_analyte = _test.exam.enable_analyte_configuration;
                                _indExam.is_imagenology = _test.exam.Section.is_imagenology;
                                _indExam.position_print = objProfile != null ? objProfile.position_print : 1 ;
                                _indExam.print_new_page = _test.exam.print_new_page;
                                _indExam.id_mic_detail_sample = _test.id_mic_detail_sample;
                                // The exam shows its own releasing user only when that user
                                // differs from the group's. Example: if the group was released by
                                // user 12, an exam released by 12 leaves release_user unset, while
                                // one released by 15 gets that user's name.
                                if(_profileN.id_release_user != id_profile) {
                                    _indExam.release_user = release_user;
                                }
                                // An imaging exam without analyte configuration prints the imaging
                                // result instead of analytes, and every other exam loads analytes.
                                if (_test.exam.enable_analyte_configuration == false && _test.exam.Section.is_imagenology == true)
                                {
                                    ExamImagenology examImagenology = new ExamImagenology();
                                    examImagenology = await CreateResultImagenology(_workOrderExamResult.id_work_order_exam_result);
                                    _indExam.examImagenology = examImagenology;
                                    _indExam.analytes = null;
                                }
                                else 
                                {
                                    var listAnalytes = new List<AnalytePrint>();
                                    // The third argument is true whenever curves is not null, and
                                    // the patient values are passed through unchanged.
                                    listAnalytes = await GetAnalytePrint(_workOrderExamResult.id_work_order_exam_result, _test.id_exam, 
                                        _test.curves == null ? false : true, false, patient_birthday, id_gender, id_patient);
                                    if (listAnalytes.Count > 0)
                                    {
                                        // Analytes with no id_analyte_references that print to PDF
                                        // are grouped by method, and the first group's method
                                        // replaces the exam method. GroupBy keeps first-appearance
                                        // order, so methods A, A, B give A. When none qualify, the
                                        // examMethod name stays, and an empty analyte list leaves
                                        // analytes unassigned.
                                        var getGRMethod = listAnalytes.Where(x => x.id_analyte_references == null && x.print_pdf_analyte == true).GroupBy(x => x.method).FirstOrDefault();
                                        if(getGRMethod != null)
                                            _indExam.method = getGRMethod.Key;
                                        _indExam.analytes = listAnalytes;
                                    }
                                }
                                // The antibiogram JSON is read only when it is present and
                                // non-empty.
                                if (_workOrderExamResult.antibiogram != "" && _workOrderExamResult.antibiogram != null) 
                                {
                                    var ListMicAntibiograms = new List<ListMicAntibiogram>();
                                    ListMicAntibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(_workOrderExamResult.antibiogram);
                                    // The deserialized list would be null for the JSON literal
                                    // "null", and Where would throw here. This branch and the
                                    // standalone branch filter before the null check. The
                                    // new-profile branch filters through a null-conditional call.
                                    var ListMicAntibiogram = ListMicAntibiograms.Where(x => x.id_work_order_exam == _workOrderExamResult.id_work_order_exam).ToList();
                                    // Each kept entry gets its bacterium and antibiogram names
                                    // through one lookup query each, and a missing row gives an
                                    // empty name.
                                    if(ListMicAntibiogram != null && ListMicAntibiogram.Count > 0)
                                    {
                                        foreach (var _antibiogram in ListMicAntibiogram)
                                        {
                                            var bacteriums =  await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                            var antibiograms = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                            _antibiogram.name_mic_bacterium = bacteriums != null ? bacteriums.bacterium : "";
                                            _antibiogram.name_mic_antibiogram = antibiograms != null ? antibiograms.antibiogram : "";
                                        }
                                    }
                                    // The filtered list is assigned even when it is empty, unlike
                                    // isolated microorganisms below, which become null when empty.
                                    _indExam.ListMicAntibiograms = ListMicAntibiogram;
                                    ListMicAntibiogram = null;
                                }
                                var ListIsolatedMicroorganims = new List<ListIsolatedMicroorganism>();
                                ListIsolatedMicroorganims = await LoadDataPrintMicro(_workOrderExamResult.id_work_order_exam_result);
                                // An empty microorganism list is stored as null.
                                _indExam.ListIsolatedMicroorganims = ListIsolatedMicroorganims.Count == 0 ? null : ListIsolatedMicroorganims;
                                // Global reference values are loaded by exam id, so every instance
                                // of the same exam gets the same set.
                                var referenceValues = await  GetGlobalReferenceValue(_test.id_exam);
                                _indExam.ListGlobalReferenceValues = referenceValues;
                                // IndividualExams is the same list object that the group holds, so
                                // Add already updates the group; the assignment below sets the
                                // same reference back.
                                IndividualExams.Add(_indExam);
                                _profileN.individualExams = IndividualExams;

                                _profileN = null;
                                IndividualExams = null;
                                _indExam = null;
                            }
                            else
                            {
                                // Starts a new group for this work-order profile. Its name comes
                                // from the profile, and the releasing user, that user's id and the
                                // validating user come from this first exam.
                                _profile.id_profile = _test.workOrderProfile.id_profile;
                                _profile.name = _test.workOrderProfile.profile.name;
                                _profile.method = "";
                                _profile.research = "ACREDITADO";
                                _profile.isProfile = true;
                                _profile.is_simple = false;
                                _profile.enable_config_analyte = false;
                                _profile.is_imagenology = false;
                                _profile.release_user = release_user;
                                _profile.id_release_user = id_profile;
                                _profile.valid_user = valid_user;
                                List<IndividualExam> IndividualExams = new List<IndividualExam>();
                                IndividualExam _indExam = new IndividualExam();
                                _indExam.id_exam = _test.id_exam;
                                _indExam.name = _test.exam.name;
                                _indExam.method = _test.examMethod == null ? "" : _test.examMethod.name;
                                _indExam.name_specimen = _test.exam.Specimen != null ? _test.exam.Specimen.name : "";
                                _indExam.is_simple = _test.exam.is_simple;
                                _indExam.enable_config_analyte = _test.exam.enable_analyte_configuration;
                                _indExam.position_print = objProfile != null ? objProfile.position_print : 1 ;
                                _indExam.is_imagenology = _test.exam.Section.is_imagenology;
                                _indExam.print_new_page = _test.exam.print_new_page;
                                _indExam.id_mic_detail_sample = _test.id_mic_detail_sample;
                                if (_test.exam.enable_analyte_configuration == false && _test.exam.Section.is_imagenology == true)
                                {
                                    ExamImagenology examImagenology = new ExamImagenology();
                                    examImagenology = await CreateResultImagenology(_workOrderExamResult.id_work_order_exam_result);
                                    _indExam.examImagenology = examImagenology;
                                    _indExam.analytes = null;
                                }
                                else
                                { 
                                    var listAnalytes = new List<AnalytePrint>();
                                    listAnalytes = await GetAnalytePrint(_workOrderExamResult.id_work_order_exam_result, _test.id_exam, 
                                        _test.curves == null ? false : true, false, patient_birthday, id_gender, id_patient);
                                    if (listAnalytes.Count > 0)
                                    {
                                        // The same method choice as in the existing-group branch:
                                        // the first method among analytes without references that
                                        // print to PDF.
                                        var getGRMethod = listAnalytes.Where(x => x.id_analyte_references == null && x.print_pdf_analyte == true).GroupBy(x => x.method).FirstOrDefault();
                                        if(getGRMethod != null)
                                            _indExam.method = getGRMethod.Key;
                                        _indExam.analytes = listAnalytes;
                                    }
                                    
                                }
                                // Like the other branches, only the antibiogram entries for this
                                // work-order exam are kept.
                                if (_workOrderExamResult.antibiogram != "" && _workOrderExamResult.antibiogram != null) 
                                {
                                    // Deserializes and filters in one step. If the JSON holds the
                                    // literal null, the list stays null and is stored as null
                                    // below.
                                    var ListMicAntibiogram = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(_workOrderExamResult.antibiogram)?.Where(x => x.id_work_order_exam == _workOrderExamResult.id_work_order_exam).ToList();
                                    if (ListMicAntibiogram != null && ListMicAntibiogram.Count > 0)
                                    {
                                        foreach (var _antibiogram in ListMicAntibiogram)
                                        {
                                            var bacteriums =  await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                            var antibiograms = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                _antibiogram.name_mic_bacterium = bacteriums != null ? bacteriums.bacterium : "";
                                                _antibiogram.name_mic_antibiogram = antibiograms != null ? antibiograms.antibiogram : "";
                                        }
                                    }
                                    _indExam.ListMicAntibiograms = ListMicAntibiogram;
                                    ListMicAntibiogram = null;
                                }
                                var ListIsolatedMicroorganims = new List<ListIsolatedMicroorganism>();
                                ListIsolatedMicroorganims = await LoadDataPrintMicro(_workOrderExamResult.id_work_order_exam_result);
                                _indExam.ListIsolatedMicroorganims = ListIsolatedMicroorganims.Count == 0 ? null : ListIsolatedMicroorganims;
                                var referenceValues = await  GetGlobalReferenceValue(_test.id_exam);
                                _indExam.ListGlobalReferenceValues = referenceValues;
                                IndividualExams.Add(_indExam);
                                _profile.individualExams = IndividualExams;
                                // Registers the group under its work-order profile id, so later
                                // exams of the same instance find it through ContainsKey.
                                ListProfiles.Add((int)_test.id_work_order_profile,_profile);
                                _indExam = null;
                            }
                        }
                        else
                        {
                            // Reached only for the first profile exam of the whole order. It
                            // builds the group the same way as the not-found case and stores it in
                            // the empty dictionary.
                            _profile.id_profile = _test.workOrderProfile.id_profile;
                            _profile.name = _test.workOrderProfile.profile.name;
                            _profile.method = "";
                            _profile.research = "ACREDITADO";
                            _profile.isProfile = true;
                            _profile.is_simple = false;
                            _profile.enable_config_analyte = false;
                            _profile.is_imagenology = false;
                            _profile.release_user = release_user;
                            _profile.id_release_user = id_profile;
                            _profile.valid_user = valid_user;
                            IndividualExam _indExam = new IndividualExam();
                            _indExam.id_exam = _test.id_exam;
                            _indExam.name = _test.exam.name;
                            _indExam.method = _test.examMethod == null ? "" : _test.examMethod.name;
                            _indExam.name_specimen = _test.exam.Specimen != null ? _test.exam.Specimen.name : "";
                            _indExam.is_simple = _test.exam.is_simple;
                            _indExam.enable_config_analyte = _test.exam.enable_analyte_configuration;
                            _indExam.is_imagenology = _test.exam.Section.is_imagenology;
                            _indExam.position_print = objProfile != null ? objProfile.position_print : 1 ;
                            _indExam.print_new_page = _test.exam.print_new_page;
                            _indExam.id_mic_detail_sample = _test.id_mic_detail_sample;
                            if (_test.exam.enable_analyte_configuration == false && _test.exam.Section.is_imagenology == true)
                            {
                                ExamImagenology examImagenology = new ExamImagenology();
                                examImagenology = await CreateResultImagenology(_workOrderExamResult.id_work_order_exam_result);
                                _indExam.examImagenology = examImagenology;
                                _indExam.analytes = null;
                            }
                            else
                            {
                                var listAnalytes = new List<AnalytePrint>();
                                listAnalytes = await GetAnalytePrint(_workOrderExamResult.id_work_order_exam_result, _test.id_exam, 
                                    _test.curves == null ? false : true, false, patient_birthday, id_gender, id_patient);
                                if (listAnalytes.Count > 0)
                                {
                                    var getGRMethod = listAnalytes.Where(x => x.id_analyte_references == null && x.print_pdf_analyte == true).GroupBy(x => x.method).FirstOrDefault();
                                    if(getGRMethod != null)
                                        _indExam.method = getGRMethod.Key;
                                    _indExam.analytes = listAnalytes;
                                }
                                
                            }
                            if (_workOrderExamResult.antibiogram != "" && _workOrderExamResult.antibiogram != null) 
                            {
                                var ListMicAntibiograms = new List<ListMicAntibiogram>();
                                ListMicAntibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(_workOrderExamResult.antibiogram);
                                var ListMicAntibiogram = ListMicAntibiograms.Where(x => x.id_work_order_exam == _workOrderExamResult.id_work_order_exam).ToList();
                                if (ListMicAntibiogram != null && ListMicAntibiogram.Count > 0)
                                {
                                    foreach (var _antibiogram in ListMicAntibiogram)
                                    {
                                        var bacteriums =  await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                        var antibiograms = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                            _antibiogram.name_mic_bacterium = bacteriums != null ? bacteriums.bacterium : "";
                                            _antibiogram.name_mic_antibiogram = antibiograms != null ? antibiograms.antibiogram : "";
                                    }
                                }
                                _indExam.ListMicAntibiograms = ListMicAntibiogram;
                                ListMicAntibiogram = null;
                            }
                            var ListIsolatedMicroorganims = new List<ListIsolatedMicroorganism>();
                            ListIsolatedMicroorganims = await LoadDataPrintMicro(_workOrderExamResult.id_work_order_exam_result);
                            _indExam.ListIsolatedMicroorganims = ListIsolatedMicroorganims.Count == 0 ? null : ListIsolatedMicroorganims;
                            var referenceValues = await  GetGlobalReferenceValue(_test.id_exam);
                            _indExam.ListGlobalReferenceValues = referenceValues;
                            List<IndividualExam> IndividualExams = new List<IndividualExam>();
                            IndividualExams.Add(_indExam);
                            _profile.individualExams = IndividualExams;
                            ListProfiles.Add((int)_test.id_work_order_profile, _profile);
                            _indExam = null;
                        }
                    }
                    else
                    {
                        // A standalone exam becomes a whole entry. Its name, method and specimen
                        // come from the exam itself, and individualExams stays null.
                        _profile.id_profile = null;
                        _profile.name = _test.exam.name;
                        _profile.method = _test.examMethod == null ? "" : _test.examMethod.name;
                        _profile.name_specimen = _test.exam.Specimen != null ? _test.exam.Specimen.name : "";
                        _profile.research = "ACREDITADO";
                        _profile.isProfile = false;
                        _profile.is_simple = _test.exam.is_simple;
                        _profile.is_imagenology = _test.exam.Section.is_imagenology;
                        _profile.enable_config_analyte = _test.exam.enable_analyte_configuration;
                        _profile.individualExams = null;
                        _profile.release_user = release_user;
                        _profile.valid_user =valid_user;
                        _profile.print_new_page = _test.exam.print_new_page;
                        _profile.id_mic_detail_sample = _test.id_mic_detail_sample;
                        // The same imaging choice as for profile exams, but the result is set on
                        // the entry itself.
                        if (_test.exam.enable_analyte_configuration == false && _test.exam.Section.is_imagenology == true)
                        {

                            ExamImagenology examImagenology = new ExamImagenology();
                            examImagenology = await CreateResultImagenology(_workOrderExamResult.id_work_order_exam_result);
                            _profile.examImagenology = examImagenology;
                            _profile.listAnalytes = null;
                        }
                        else
                        {
                            var listAnalytes = new List<AnalytePrint>();
                            listAnalytes = await GetAnalytePrint(_workOrderExamResult.id_work_order_exam_result, _test.id_exam, 
                                _test.curves == null ? false : true, false, patient_birthday, id_gender, id_patient);
                            if (listAnalytes.Count > 0)
                            {
                                
                                // Here the method is taken from analytes that do have
                                // id_analyte_references and print to PDF, which is the opposite
                                // filter from the profile branches. The first method group in list
                                // order wins, and the examMethod name stays when none match.
                                var getGRMethod = listAnalytes.Where(x => x.id_analyte_references != null && x.print_pdf_analyte == true).GroupBy(x => x.method).FirstOrDefault();
                                if(getGRMethod != null)
                                    _profile.method = getGRMethod.Key;
                                _profile.listAnalytes = listAnalytes;
                            }  
                        }

                        if (_workOrderExamResult.antibiogram != "" && _workOrderExamResult.antibiogram != null) 
                        {
                            var ListMicAntibiograms = new List<ListMicAntibiogram>();
                            ListMicAntibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(_workOrderExamResult.antibiogram);
                            var ListMicAntibiogram = ListMicAntibiograms.Where(x => x.id_work_order_exam == _workOrderExamResult.id_work_order_exam).ToList();
                            if (ListMicAntibiogram != null && ListMicAntibiogram.Count > 0)
                            {
                                foreach (var _antibiogram in ListMicAntibiogram)
                                {
                                    if (_antibiogram.id_work_order_exam != _workOrderExamResult.id_work_order_exam)
                                        continue;
                                    var bacteriums =  await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                    var antibiograms = await _context.Antibiograms.Where(x =>x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                    _antibiogram.name_mic_bacterium = bacteriums != null ? bacteriums.bacterium : "";
                                    _antibiogram.name_mic_antibiogram = antibiograms != null ? antibiograms.antibiogram : "";
                                }
                            }
                            _profile.ListMicAntibiograms = ListMicAntibiogram;
                            ListMicAntibiogram = null;
                        }
                        var ListIsolatedMicroorganims = new List<ListIsolatedMicroorganism>();
                        ListIsolatedMicroorganims = await LoadDataPrintMicro(_workOrderExamResult.id_work_order_exam_result);
                        // Microorganisms are assigned only when the list has items; otherwise the
                        // property is not set here.
                        if (ListIsolatedMicroorganims != null && ListIsolatedMicroorganims.Count > 0)
                            _profile.ListIsolatedMicroorganims = ListIsolatedMicroorganims;
                        var referenceValues = await  GetGlobalReferenceValue(_test.id_exam);
                        // Reference values are copied into this exam's own list, which is created
                        // fresh on each iteration.
                        ListGlobalReferenceValues.AddRange(referenceValues);
                        _profile.ListGlobalReferenceValues = ListGlobalReferenceValues;
                        // Only standalone entries go into ListCaptures, because profile groups are
                        // already held by reference in ListProfiles.
                        ListCaptures.Add(_profile);
                    }
                }
                
                
                // Clears the per-exam locals. The entries added above keep their own references,
                // so their content is unaffected.
                _workOrderExamResult = null;
                release_user = null;
                valid_user = null;
                _profile = null;
                ListGlobalReferenceValues = null;
                continue;

            }
            // Profile groups and standalone exams are returned separately. Dictionary<TKey,TValue>
            // does not promise an enumeration order, so a consumer that needs one can use the
            // id_work_order_profile keys or position_print.
            lstPrintResultTest.ListProfiles = ListProfiles;
            lstPrintResultTest.ListExams = ListCaptures;
            lstPrintResultTest.ListImaaginingDocuments = ListImaaginingDocuments;
            // This is an empty string when no exam had a released result.
            lstPrintResultTest.FirstImpresion = firstImpresion;
            return lstPrintResultTest;
        }
    }
}
