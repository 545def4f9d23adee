/*
 * Manages exam configuration data through the shared _context: it lists and bulk-imports exam
 * indications from CSV, checks whether an exam can be used, marks exams complete, resolves analyte
 * text alerts, syncs available precoded texts, and stores analyte comments, chart flags and an
 * exam-wide reference text. Each method that writes calls SaveChangesAsync itself. The CSV import
 * carries state across rows: it may save more than once per row, and it clears the change tracker
 * when a row fails so later rows continue. Validation reports problems as a returned message,
 * while the update methods report missing records by throwing.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using SysException = System.Exception;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Projects each exam-indication link into its id and indication text. An exam with no
        /// links gives an empty list.
        /// </summary>
        public async Task<List<ListExamIndications>> ListIndicationsByExam(int id_exam)
        {
            return await _context.ExamsIndications.Include(x => x.ExamIndication)
                                                 .Where(x => x.id_exam == id_exam)
                                                 .Select(x => new ListExamIndications
                                                 {
                                                     id_exam_indication = x.id_exam_indication,
                                                     indication = x.ExamIndication.indication
                                                 }).ToListAsync();
        }
        /// <summary>
        /// Creates indications and exam-indication links from a CSV file with the exam code in
        /// column 0 and the indication text in column 1. A file whose name does not end in ".csv"
        /// is ignored without error. The string comparison is case-sensitive, so a name ending in
        /// ".CSV" is also skipped.
        /// </summary>
        public async Task UploadFileExamIndications(UploadCsv model)
        {
            if (model.csvFile.FileName.EndsWith(".csv"))
            {
                StreamReader sreader;
                using (sreader = new StreamReader(model.csvFile.OpenReadStream()))
                {
                    // The first line is read as the header so that the loop below starts at the
                    // data rows.
                    string[] headers = sreader.ReadLine().Split(',');

                    while (!sreader.EndOfStream)
                    {
                        // Fields are split on every comma. A row with fewer than two fields throws
                        // on rows[1], and the catch at the end of the loop logs that row and skips
                        // it.
                        string[] rows = sreader.ReadLine().Split(',');
                        try
                        {
                            string codeExam = rows[0];
                            string indication = rows[1];
                            int id_exam = 0;
                            int id_indication = 0;

                            // An empty indication leaves id_indication at 0, and that later blocks
                            // the link even when the exam code matches.
                            if (indication != "")
                            {
                                // Both sides are upper-cased, so the match ignores case. For
                                // example, "fasting" in the file finds a stored "FASTING" and
                                // reuses it.
                                var indica = await _context.ExamIndication.Where(x => x.indication.ToUpper() == indication.ToUpper()).FirstOrDefaultAsync();
                                if(indica != null)
                                {
                                    id_indication = indica.id_exam_indication;
                                }
                                else
                                {
                                    // A new indication is stored upper-cased and saved at once so
                                    // its generated key can be used for the link. A save failure
                                    // is rethrown as KernelConflictException, which the row-level
                                    // catch then logs.
                                    try
                                    {
                                        ExamIndication newExamIndication = new ExamIndication();
                                        newExamIndication.indication = indication.ToUpper();
                                        _context.ExamIndication.Add(newExamIndication);
                                        await _context.SaveChangesAsync();

                                        id_indication = newExamIndication.id_exam_indication;
                                    }
                                    catch (SysException e)
                                    {
                                        throw new KernelConflictException(e.Message);
                                    }
                                }
                            }
                            if (codeExam != "")
                            {
                                // Exam codes are matched without regard to case, in the same way
                                // as indications.
                                var exam = await _context.Exams.Where(x => x.code.ToUpper() == codeExam.ToUpper()).FirstOrDefaultAsync();
                                if(exam != null)
                                {
                                    id_exam = exam.id_exam;
                                    // Both ids must be nonzero. A row whose code matches no exam
                                    // can still add a new indication, but it adds no link.
                                    if (id_exam != 0 && id_indication != 0)
                                    {
                                        // Checking for the pair first means importing the same
                                        // file again adds no duplicate links.
                                        var exist = await _context.ExamsIndications.Where(e => e.id_exam == id_exam && e.id_exam_indication == id_indication).FirstOrDefaultAsync();
                                        if (exist == null)
                                        {
                                            try
                                            {
                                                ExamsIndications examsIndications = new ExamsIndications();
                                                examsIndications.id_exam = id_exam;
                                                examsIndications.id_exam_indication = id_indication;

                                                _context.ExamsIndications.Add(examsIndications);
                                                await _context.SaveChangesAsync();
                                            }
                                            catch (SysException e)
                                            {
                                                throw new KernelConflictException(e.Message);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch(SysException e)
                        {
                            // Split always returns at least one element, so rows[0] can be read
                            // here even when the row was too short.
                            Console.WriteLine(e.Message + rows[0]);
                            // The failed row's entities leave the context, so later saves do not retry them.
                            _context.ChangeTracker.Clear();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the exam is usable; otherwise it returns a message. The checks run in
        /// order: the exam exists, then is_complete is set, then, only when a commercial line is
        /// given, a current price exists. The first check that fails decides the message.
        /// </summary>
        public async Task<string> ExamValidation(int id_exam, int? id_commercial_line = null)
        {
            var exam = await _context.Exams.Where(e => e.id_exam == id_exam).FirstOrDefaultAsync();

            if (exam == null)
                return "El Examen Solicitado no Existe";

            if (!exam.is_complete)
                return "No se ha concluido el proceso de configuración del examen seleccionado: " + exam.name;

            // Local server time is the reference point for the price validity window.
            DateTime now = DateTime.Now;
            if (id_commercial_line != null)
            {
                // A price counts when its rate belongs to the commercial line and now lies between
                // from and to, both inclusive. A null to means the window stays open, so a price
                // whose from is already past and whose to is null is always current.
                var price = await _context.Price.Include(p => p.Rate).Where(p => p.Rate.id_commercial_line == id_commercial_line && p.id_exam == id_exam && p.from <= now && (p.to == null || p.to.Value >= now)).FirstOrDefaultAsync();
                if (price == null)
                    return $"El Exámen {exam.name} no cuenta con un Precio de Venta";
            }
            return null;
        }
        
        /// <summary>
        /// Builds a map from reference type id to name. Dictionary.Add throws if two rows share the
        /// same id.
        /// </summary>
        public async Task<Dictionary<int, string>> GetReferencesTypes()
        {
            var reference_types = new Dictionary<int, string>();
            var types = await _context.ReferenceTypes.ToListAsync();
            foreach (var item in types)
            {
                reference_types.Add(item.id_reference_type, item.name);
            }

            return reference_types;
        }
        
        /// <summary>
        /// Sets is_complete, the flag that ExamValidation requires. This method only ever sets it
        /// to true. A missing exam throws KeyNotFoundException and nothing is saved.
        /// </summary>
        public async Task UpdateCompleteExam(int id_exam)
        {
            var exam = await _context.Exams.Where(e => e.id_exam == id_exam).FirstOrDefaultAsync();

            if (exam == null)
                throw new KeyNotFoundException("No se encontro el examen seleccionado");

            exam.is_complete = true;

            await _context.SaveChangesAsync();
        }
        
        /// <summary>
        /// Picks one of two alert sources. When a work-order analyte id is given and found, the
        /// result is the alerts whose ids are stored on that analyte. Otherwise the result is every
        /// active alert of the age/gender range. A value of 0 means no analyte was given.
        /// </summary>
        public async Task<List<ListAnalyteTextAlerts>> GetAnalytesTextAlertsByAgeGender(int id_analyte_age_gender_range, int id_work_order_exam_analyte = 0)
        {
            bool result = false;
            WorkOrderExamAnalyte work_order_exam_analyte = new WorkOrderExamAnalyte();

            if (id_work_order_exam_analyte == 0)
            {
                result = false;
            }
            else
            {
                try
                {
                    // FindAsync gives null for an unknown id. An exception during the lookup is
                    // caught as well, and both cases fall back to the range query.
                    work_order_exam_analyte = await _context.WorkOrderExamAnalyte.FindAsync(id_work_order_exam_analyte);
                    result = work_order_exam_analyte != null;
                }
                catch (SysException)
                {
                    result = false;
                }
            }
            if (result)
            {
                List<ListAnalyteTextAlerts> respuesta = new List<ListAnalyteTextAlerts>();
                // A stored analyte with a null id list returns an empty list and does not fall
                // back to the range alerts.
                if (work_order_exam_analyte.ids_analyte_text_alerts != null)
                {
                    // The stored ids are a bracketed, comma-separated list such as "[3,7]", which
                    // gives "3" and "7". An empty list such as "[]" gives no alerts.
                    string[] ids = work_order_exam_analyte.ids_analyte_text_alerts.Trim('[', ']').Split(',');
                    // Trimming the brackets leaves an empty string for "[]". Without this check,
                    // Split would give one empty element to convert.
                    if (work_order_exam_analyte.ids_analyte_text_alerts.Trim('[', ']').Length > 0)
                    {
                        foreach (var id in ids)
                        {
                            // Runs one query per stored id, so the result keeps the stored order.
                            // Ids that are inactive or missing are left out without an error.
                            var response = await _context.AnalyteTextAlerts
                                                            .Where(x => x.id_analyte_text_alert == Convert.ToInt32(id)
                                                                    && x.is_active == true)
                                                            .Select(x => new ListAnalyteTextAlerts
                                                            {
                                                                id_analyte_text_alert = x.id_analyte_text_alert,
                                                                text_alert = x.text
                                                            })
                                                            .FirstOrDefaultAsync();
                            if (response != null)
                            {
                                respuesta.Add(response);
                            }
                        }
                    }
                }
                return respuesta;
            }
            else
            {
                // Fallback path, used when no analyte was given or the analyte was not found.
                return await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range && x.is_active == true)
                                                                            .Select(x => new ListAnalyteTextAlerts
                                                                            {
                                                                                id_analyte_text_alert = x.id_analyte_text_alert,
                                                                                text_alert = x.text
                                                                            }).ToListAsync();
            }
        }
        /// <summary>
        /// Makes the saved availables for model.id_analyte_precoded_text match
        /// model.list_availables. Rows not in the list are deleted, and rows in the list that are
        /// missing are added. The deletions are committed by the first save, before any additions,
        /// so a failure while adding leaves the deletions in place.
        /// </summary>
        public async Task CreateOrUpdateAvailables(CreateOrUpdateAvailable model)
        {
            var list = await _context.AnalytePrecodedTextAvailables.Where(x => x.id_analyte_precoded_text == model.id_analyte_precoded_text).ToListAsync();

            var list_remove = new List<AnalytePrecodedTextAvailable>();
            foreach (var item in list)
            {
                // Rows are matched on id_precoded_text alone, because every loaded row already
                // belongs to the same analyte precoded text.
                if (model.list_availables.Where(x => x.id_precoded_text == item.id_precoded_text).FirstOrDefault() == null)
                {
                    list_remove.Add(item);
                }
            }

            _context.AnalytePrecodedTextAvailables.RemoveRange(list_remove);
            await _context.SaveChangesAsync();

            var list_add = new List<AnalytePrecodedTextAvailable>();

            foreach (var item in model.list_availables)
            {
                // Existence is checked in the database after the deletions were saved, so only
                // texts that are truly missing are queued.
                var exist = await _context.AnalytePrecodedTextAvailables
                        .Where(x => x.id_analyte_precoded_text == model.id_analyte_precoded_text)
                        .Where(x => x.id_precoded_text == item.id_precoded_text)
                        .FirstOrDefaultAsync();

                if (exist == null)
                {
                    exist = new AnalytePrecodedTextAvailable
                    {
                        id_analyte_precoded_text = model.id_analyte_precoded_text,
                        id_precoded_text = item.id_precoded_text
                    };

                    list_add.Add(exist);
                }
            }

            _context.AnalytePrecodedTextAvailables.AddRange(list_add);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Finds the result of the exam within the work order, then the latest validated analyte
        /// row, and overwrites its comments. It throws KernelNotFoundException when there is no
        /// result or when the analyte has not been validated yet.
        /// </summary>
        public async Task SaveCommentByAnalyte(AnalytesCaptureComments model)
        {
            var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_exam == model.id_exam).Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();
            if (work_order_exam_result != null)
            {
                // Only rows with both a validation user and a validation date qualify. Ordering by
                // id in descending order picks the most recently created one.
                var work_order_exam_analyte = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
                                                                                 .Where(x => x.id_analyte == model.id_analyte)
                                                                                 .Where(x => x.id_user_validation != null && x.date_validation != null)
                                                                                 .OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefaultAsync();
                if (work_order_exam_analyte != null)
                {
                    work_order_exam_analyte.comments = model.comment;
                    await _context.SaveChangesAsync();
                }
                else
                    throw new KernelNotFoundException("Aun no se ha liberado el resultado");
            }
            else
                throw new KernelNotFoundException("Aun no hay un resultado");
        }
        /// <summary>
        /// Keeps a single reference text per exam. It updates the first ExamTextAlert of the exam
        /// if one exists and creates one otherwise. The exam itself must exist, or
        /// KernelNotFoundException is thrown.
        /// </summary>
        public async Task SaveGlobalReferenceValue(GlobalReferenceValeExam model)
        {
            var exam = await _context.Exams.Where(x => x.id_exam == model.id_exam).FirstOrDefaultAsync();
            if (exam == null)
                throw new KernelNotFoundException("Mo se enconto el examen seleccionado");

            var global_reference = await _context.ExamTextAlerts.Where(x => x.id_exam == model.id_exam).FirstOrDefaultAsync();
            if (global_reference != null)
            {
                global_reference.text = model.reference_value;
                await _context.SaveChangesAsync();
            }
            else
            {
                var create_global_reference = new ExamTextAlert();
                create_global_reference.id_exam = model.id_exam;
                create_global_reference.text = model.reference_value;
                _context.ExamTextAlerts.Add(create_global_reference);
                await _context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// When no text is stored, the model comes back with its default values. The exam's
        /// existence is not checked here.
        /// </summary>
        public async Task<GlobalReferenceValeExam> GlobalReferenceValue(int id_exam)
        {
            var model = new GlobalReferenceValeExam();
            var global_reference = await _context.ExamTextAlerts.Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();

            if (global_reference != null)
            {
                model.id_exam = global_reference.id_exam;
                model.reference_value = global_reference.text;
            }
            

            return model;
        }
        /// <summary>
        /// Uses the same lookup of the latest validated analyte as SaveCommentByAnalyte, with the
        /// same exceptions, but sets print_chart instead of comments.
        /// </summary>
        public async Task SaveAnalytePrinChart(AnalyteSavePrintChart model)
        {
            var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_exam == model.id_exam).Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();
            if (work_order_exam_result != null)
            {
                var work_order_exam_analyte = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
                                                                                 .Where(x => x.id_analyte == model.id_analyte)
                                                                                 .Where(x => x.id_user_validation != null && x.date_validation != null)
                                                                                 .OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefaultAsync();
                if (work_order_exam_analyte != null)
                {
                    work_order_exam_analyte.print_chart = model.print_chart;
                    await _context.SaveChangesAsync();
                }
                else
                    throw new KernelNotFoundException("Aun no se ha liberado el resultado");
            }
            else
                throw new KernelNotFoundException("Aun no hay un resultado");
        }
    }
}
