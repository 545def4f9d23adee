/*
 * Saves one batch of captured lab results for a work order through the EF Core context. Each
 * analyte item is matched to the order's exam and its method is recorded. A log note is written
 * through UpdateLogs, then the candidate methods are resolved. A new WorkOrderExamAnalyte row is
 * appended unless the item is already validated or its value matches the latest stored one. Each
 * bacterium then gets a result row, antibiogram JSON and a deduplicated bacterium row. Finally an
 * order still at status 1 moves to status 2 with a log entry, and each SaveChangesAsync call
 * persists what has been added so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using System.Net.Mail;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.IO;
using System.Drawing.Imaging;
using HtmlAgilityPack;
using iTextSharp.text;
using Kernel.Domain.DTO.Configuration;
using iTextSharp.text.pdf;
using dtoExam = Kernel.Domain.DTO.Configuration;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using System.Net.Http.Json;
using System.Xml.Serialization;
using System.Data;
using System.Linq.Expressions;
using ClosedXML.Excel;
using System.Security.Claims;
using System.Data.Common;
using static System.Net.WebRequestMethods;
using System.Transactions;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Saves one capture request for a work order. It handles analyte values first, then
        /// bacteria and antibiograms, and finally moves a status-1 order to status 2. The returned
        /// list holds the analyte items saved as new values, with the range and alerts they were saved with.
        /// </summary>
        public async Task<List<dtoExam.ResultCapture.ItemAnalyteCapture>> SaveCapture(dtoExam.ResultCapture.SaveCapture saveCapture, int id_user)
        {
            // The lettered checkpoints mark stages of the method for timing; they are written out
            // only by the host check at the end, so they have no effect on what is saved.
            MonitorTime mt = new MonitorTime();
            mt.AddCheckpoint("A");
            // Collects only the items that led to a new WorkOrderExamAnalyte row; items that are
            // skipped as validated, unchanged or without a matching method are left out, so the
            // caller can tell which captures were actually stored.
            List<dtoExam.ResultCapture.ItemAnalyteCapture> result = new List<dtoExam.ResultCapture.ItemAnalyteCapture>();
            WorkOrderLogs work_order_logs = null;
            // Note kind handed to UpdateLogs: 3 by default, set to 2 by the curve scans below. It
            // lives outside the item loop, so the non-simple branch without curves passes whatever
            // value an earlier item left.
            int note_log = 3;
            // Target status used at the end when the order is still at status 1.
            var id_estatus = 2;
            // Items are processed one by one, and each saves its own rows before the next starts,
            // so a failure part way leaves the earlier items stored.
            foreach (var item in saveCapture.analytes_capture)
            {
                var newWorkOrderExamResult = new WorkOrderExamResult();
                mt.AddCheckpoint("B");
                // When the item carries a positive id_work_order_exam the match is pinned to that
                // row; otherwise the first row of the order with this exam is taken. The result is
                // dereferenced right away, so an exam that is not on the order throws a
                // NullReferenceException.
                var work_order_exam = await this._context.WorkOrderExam
                            .Include(x => x.exam)
                            .FirstOrDefaultAsync(x =>
                            x.id_work_order == saveCapture.id_work_order &&
                            x.id_exam == item.id_exam &&
                            (item.id_work_order_exam != null && item.id_work_order_exam > 0 ? x.id_work_order_exam == item.id_work_order_exam : true));
                mt.AddCheckpoint("C");
                // Passes the work order exam and the item's method id to UpdateMethodExamWOWR;
                // this runs even for items that the validation check below then skips.
                await UpdateMethodExamWOWR(work_order_exam.id_work_order_exam, item.id_app_code_or_method_exam);
                mt.AddCheckpoint("D");
                // Existing result row for this exam on the work order exam; without one there can
                // be no stored value yet, so the validation check is skipped.
                var woer_validation = await this._context.WorkOrderExamResult.Where(x => x.id_exam == item.id_exam && x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
                if (woer_validation != null)
                {
                    // Newest value of this analyte that carries a validation date; if there is
                    // one, the item is skipped with no log and no new value.
                    var woea = await this._context.WorkOrderExamAnalyte
                    .Where(x => x.id_work_order_exam_result == woer_validation.id_work_order_exam_result
                    && x.id_analyte == item.id
                    && x.date_validation != null)
                    .OrderByDescending(x => x.id_work_order_exam_analyte)
                    .FirstOrDefaultAsync();
                    if (woea != null)
                    {
                        mt.AddCheckpoint("C1");
                        continue;
                    }
                }

                mt.AddCheckpoint("E");
                dtoExam.ResultCapture.MethodExam methodexam = new dtoExam.ResultCapture.MethodExam();
                // Simple exams take their methods from the app codes of the analyte's info record;
                // other exams take them from ExamMethods.
                if (work_order_exam.exam.is_simple)
                {
                    mt.AddCheckpoint("F");
                    // The first analyte of the exam stands for the whole exam when looking up app
                    // codes.
                    var analito_aux = await this._context.Analytes.Where(x => x.id_exam == work_order_exam.id_exam).FirstOrDefaultAsync();
                    var ids_methods_capture = await this._context.AppCodes.Where(x => x.id_info_analyte == analito_aux.id_info_analyte).Select(x => x.id_app_code).ToListAsync();
                    // For each app code, the row for the main method is fetched; when several
                    // match the item's id_app_code_or_method_exam, the last one wins.
                    foreach (var appcode in ids_methods_capture)
                    {
                        var method_codes = await this._context.AppCodeMethods.Where(x =>
                        x.id_app_code == appcode &&
                        x.id_method == item.id_exam_method_main).Include(x => x.Method).Select(x => new dtoExam.ResultCapture.MethodExam
                        {
                            id_exam_method = x.id_app_code_method,
                            name = x.Method.name,
                            code = x.Method.code,
                            id_method = x.id_method
                        }).FirstOrDefaultAsync();
                        if (method_codes != null)
                            if (method_codes.id_exam_method == item.id_app_code_or_method_exam)
                            {
                                methodexam = method_codes;
                            }
                    }

                    // Without a curve profile the note is always 3.
                    if (work_order_exam.curves == null)
                    {
                        note_log = 3;
                        await UpdateLogs(note_log, work_order_exam.id_work_order_exam, saveCapture.id_work_order, id_user,
                                         item.id_exam, item.capture, item.id_exam_method, item.id_type_analyte, item.id);
                    }
                    else
                    {
                        // The curves column holds a JSON list of curve profile entries; each
                        // entry's time.value is compared with the sampling point the item was
                        // captured for.
                        var curve = JsonConvert.DeserializeObject<List<dtoExam.WorkOrder.WorkOrderCurveProfile>>(work_order_exam.curves);

                        foreach (var i in curve)
                        {
                            // sub_id is the sampling point as a string; Convert.ToInt16 returns 0
                            // for null and throws FormatException for non-numeric text.
                            var idtime = Convert.ToInt16(item.sub_id);

                            // All result rows of this work order exam; when none exist, no sample
                            // of the curve has been saved yet.
                            var curveexamresult = await this._context.WorkOrderExamResult.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).ToListAsync();
                            if (curveexamresult.Count() > 0)
                            {
                                // For every existing result row the note is reset to 3 and set to
                                // 2 when this time point has no stored samples and is not the
                                // item's own time. Because the value is overwritten per entry, the
                                // last curve entry decides. Example: times 0, 30, 60, item sub_id
                                // 30, samples stored at 0 and 30 give 3, 3, then 2 for 60, so the
                                // log gets 2.
                                foreach (var curv in curveexamresult)
                                {
                                    note_log = 3;
                                    var sampling_analytes = await this._context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == curv.id_work_order_exam_result && x.number_sampling == i.time.value).ToListAsync();
                                    // ToListAsync never returns null, so only the empty-list test
                                    // matters here.
                                    if (sampling_analytes == null || (sampling_analytes != null && sampling_analytes.Count() == 0))
                                    {
                                        if (idtime != i.time.value)
                                        {
                                            note_log = 2;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no result rows, any entry equal to the item's time sets 2
                                // and nothing resets it. If no entry matches, the note keeps the
                                // value it had before the loop.
                                if (idtime == i.time.value)
                                {
                                    note_log = 2;
                                }
                            }
                        }

                        // One log per item, written after the whole curve scan has settled the
                        // note.
                        await UpdateLogs(note_log, work_order_exam.id_work_order_exam, saveCapture.id_work_order, id_user,
                                                 item.id_exam, item.capture, item.id_exam_method, item.id_type_analyte, item.id);
                        mt.AddCheckpoint("G");
                    }
                }
                else
                {
                    mt.AddCheckpoint("H");
                    // FirstOrDefaultAsync yields null when the exam has no method row for the main
                    // method, unlike the simple branch, which keeps a default object.
                    methodexam = await this._context.ExamMethods.Where(x =>
                                                       x.id_exam == work_order_exam.id_exam &&
                                                       x.id_method == item.id_exam_method_main
                                                 ).Select(x => new dtoExam.ResultCapture.MethodExam
                                                 {
                                                     id_method = (int)x.id_method,
                                                     code = x.code,
                                                     name = x.name,
                                                     id_exam_method = x.id_exam_method
                                                 }).FirstOrDefaultAsync();
                    if (work_order_exam.curves == null)
                    {
                        // Passes 0 for the analyte type and analyte id and the note_log left from
                        // earlier items, unlike the other UpdateLogs calls.
                        await UpdateLogs(note_log, work_order_exam.id_work_order_exam, saveCapture.id_work_order, id_user,
                                         item.id_exam, item.capture, item.id_exam_method, 0, 0);
                    }
                    else
                    {
                        // Same curve scan as in the simple branch, with the same rule that the
                        // last curve entry decides the note.
                        var curve = JsonConvert.DeserializeObject<List<dtoExam.WorkOrder.WorkOrderCurveProfile>>(work_order_exam.curves);

                        foreach (var i in curve)
                        {
                            var idtime = Convert.ToInt16(item.sub_id);

                            var curveexamresult = await this._context.WorkOrderExamResult.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).ToListAsync();
                            if (curveexamresult.Count() > 0)
                            {
                                foreach (var curv in curveexamresult)
                                {
                                    note_log = 3;
                                    var sampling_analytes = await this._context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == curv.id_work_order_exam_result && x.number_sampling == i.time.value).ToListAsync();
                                    if (sampling_analytes == null || (sampling_analytes != null && sampling_analytes.Count() == 0))
                                    {
                                        if (idtime != i.time.value)
                                        {
                                            note_log = 2;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (idtime == i.time.value)
                                {
                                    note_log = 2;
                                }
                            }
                        }

                        await UpdateLogs(note_log, work_order_exam.id_work_order_exam, saveCapture.id_work_order, id_user,
                                                 item.id_exam, item.capture, item.id_exam_method, item.id_type_analyte, item.id);
                    }
                    mt.AddCheckpoint("I");
                }
                mt.AddCheckpoint("J");
                // Same lookup as the validation check; null here means the result row is created
                // below on the first saved value.
                newWorkOrderExamResult = await this._context.WorkOrderExamResult.Where(x => x.id_exam == item.id_exam && x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
                // Analyte with its number format and exam; it is used without a null check, so an
                // unknown analyte id throws.
                var analito = await this._context.Analytes.Include(x => x.AnalyteNumber).Include(x => x.Exam).Where(x => x.id_analyte == item.id).FirstOrDefaultAsync();
                List<dtoExam.ResultCapture.MethodExam> methods = new List<dtoExam.ResultCapture.MethodExam>();
                mt.AddCheckpoint("K");
                // An analyte that references another one takes its candidate methods from the
                // referenced analyte's exam. Unlike the single lookup above, the list holds every
                // method of every app code or every method of the exam.
                if (analito.id_analyte_references != null)
                {
                    mt.AddCheckpoint("L");
                    var analito_aux = await this._context.Analytes.Where(x => x.id_analyte == analito.id_analyte_references).Include(x => x.Exam).FirstOrDefaultAsync();
                    if (analito_aux.Exam.is_simple)
                    {
                        var ids_methods_capture = await this._context.AppCodes.Where(x => x.id_info_analyte == analito_aux.id_info_analyte).Select(x => x.id_app_code).ToListAsync();
                        foreach (var appcode in ids_methods_capture)
                        {
                            var method_codes = await this._context.AppCodeMethods.Where(x =>
                            x.id_app_code == appcode).Include(x => x.Method).Select(x => new dtoExam.ResultCapture.MethodExam
                            {
                                id_method = (int)x.id_method,
                                code = x.Method.code,
                                name = x.Method.name,
                                id_exam_method = x.id_app_code_method
                            }).ToListAsync();
                            methods.AddRange(method_codes);
                        }
                    }
                    else
                    {
                        var ids_methods_capture = await this._context.ExamMethods.Where(x =>
                                                           x.id_exam == analito_aux.Exam.id_exam
                                                     ).Select(x => new dtoExam.ResultCapture.MethodExam
                                                     {
                                                         id_method = (int)x.id_method,
                                                         code = x.code,
                                                         name = x.name,
                                                         id_exam_method = x.id_exam_method
                                                     }).ToListAsync();
                        methods.AddRange(ids_methods_capture);
                    }
                    // At this point methods may be empty, in which case no method matches below
                    // and the value is not saved.
                    mt.AddCheckpoint("N");
                }
                else
                {
                    mt.AddCheckpoint("O");
                    if (analito.Exam.is_simple)
                    {
                        var ids_methods_capture = await this._context.AppCodes.Where(x => x.id_info_analyte == analito.id_info_analyte).Select(x => x.id_app_code).ToListAsync();
                        foreach (var appcode in ids_methods_capture)
                        {
                            var method_codes = await this._context.AppCodeMethods.Where(x =>
                            x.id_app_code == appcode).Include(x => x.Method).Select(x => new dtoExam.ResultCapture.MethodExam
                            {
                                id_method = (int)x.id_method,
                                code = x.Method.code,
                                name = x.Method.name,
                                id_exam_method = x.id_app_code_method
                            }).ToListAsync();
                            methods.AddRange(method_codes);
                        }
                    }
                    else
                    {
                        var ids_methods_capture = await this._context.ExamMethods.Where(x =>
x.id_exam == analito.Exam.id_exam
                                                   ).Select(x => new dtoExam.ResultCapture.MethodExam
                                                   {
                                                       id_method = (int)x.id_method,
                                                       code = x.code,
                                                       name = x.name,
                                                       id_exam_method = x.id_exam_method
                                                   }).ToListAsync();
                        methods.AddRange(ids_methods_capture);
                    }
                    mt.AddCheckpoint("P");
                }

                mt.AddCheckpoint("Q");
                // Only items with an id_exam_method are saved; others get just the log written
                // above.
                if (item.id_exam_method != null)
                {
                    // The result row is saved at once so its generated id_work_order_exam_result
                    // is available to the analyte rows added below.
                    if (newWorkOrderExamResult == null)
                    {
                        // Both method columns receive the same id_exam_method value from
                        // methodexam.
                        newWorkOrderExamResult = new WorkOrderExamResult()
                        {
                            id_exam = item.id_exam,
                            id_exam_method = methodexam.id_exam_method,
                            id_app_code_method = methodexam.id_exam_method,
                            id_work_order_exam = work_order_exam.id_work_order_exam
                        };
                        this._context.WorkOrderExamResult.Add(newWorkOrderExamResult);
                        await this._context.SaveChangesAsync();
                    }
                    var new_analisis_exam = new WorkOrderExamAnalyte();
                    // Parsed capture slots: a nonzero id_precoded_text, otherwise a non-empty
                    // text, otherwise number decides which value column the new row fills. A
                    // precoded text id of 0 cannot be told apart from none.
                    int id_precoded_text = 0;
                    float number = 0;
                    string text = "";
                    string capture_aux = "";

                    // An empty capture clears a stored value by adding a row whose value columns
                    // are null and reporting the item. If nothing was stored before, nothing is
                    // added. This row carries no method ids or range.
                    if (item.capture == "")
                    {
                        var last_analisis = await this._context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result
                    && x.id_analyte == item.id).OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefaultAsync();
                        if (last_analisis != null)
                        {
                            new_analisis_exam = new WorkOrderExamAnalyte()
                            {
                                id_work_order_exam_result = newWorkOrderExamResult.id_work_order_exam_result,
                                id_analyte = item.id,
                                id_user = id_user,
                                id_precoded_text = null,
                                number = null,
                                text = null
                            };
                            this._context.WorkOrderExamAnalyte.Add(new_analisis_exam);
                            result.Add(item);
                        }
                        await this._context.SaveChangesAsync();

                    }

                    if (item.capture != "")
                    {
                        var id_analyte_type = item.id_type_analyte;
                        switch (id_analyte_type)
                        {
                            case 1:
                                id_precoded_text = Convert.ToInt32(item.capture);
                                break;
                            case 2:
                                // Math.Round rounds halves to even: "12.6" becomes 13, but "12.5"
                                // becomes 12 and "13.5" becomes 14.
                                number = Convert.ToInt32(Math.Round(Convert.ToDouble(item.capture)));
                                break;
                            case 3:
                                number = (float)Convert.ToDouble(item.capture);
                                break;
                            case 4:
                                number = (float)Convert.ToDouble(item.capture);
                                break;
                            case 5:
                                number = (float)Convert.ToDouble(item.capture);
                                break;
                            case 6:
                                text = item.capture;
                                break;
                            case 7:
                                number = (float)Convert.ToDouble(item.capture);
                                break;
                            case 14:
                                capture_aux = item.capture;
                                break;
                        }

                        // A type 14 capture is either an existing file name, recognised by
                        // containing result-, which is stored as the text as is, or base64 PDF
                        // content, which is written to a new file whose name becomes the text.
                        if (capture_aux != "")
                        {
                            if (!capture_aux.Contains("result-"))
                            {
                                var absolute_path = new string[] { "Storage", "ExternalDocuments" };

                                var base_doc = "result-";
                                // Convert the current date and time to a count of milliseconds
                                long millisecondsSinceEpoch = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                                // DateTime.Now.Ticks counts local-time ticks from
                                // DateTime.MinValue, so the number in the name is milliseconds
                                // since that point, not a Unix timestamp. It keeps names distinct
                                // only down to one millisecond.
                                var absoluth_name_file = base_doc + millisecondsSinceEpoch.ToString() + ".pdf";

                                text = absoluth_name_file;
                                // Invalid base64 throws FormatException before any file is
                                // created.
                                Byte[] aux_plan = Convert.FromBase64String(capture_aux);

                                var absolute_path_list = absolute_path.ToList();
                                absolute_path_list.Add(absoluth_name_file);

                                // Storage/ExternalDocuments is relative to the process working
                                // directory. FileMode.CreateNew throws IOException when the name
                                // already exists, for example for two documents in the same
                                // millisecond.
                                using (FileStream aux_fs = new FileStream(Path.Combine(absolute_path_list.ToArray().ToList().ToArray()), FileMode.CreateNew))
                                {
                                    // Closing the writer also closes the underlying stream; the
                                    // using block then disposes it again, which is harmless.
                                    BinaryWriter aux_w = new BinaryWriter(aux_fs);
                                    aux_w.Write(aux_plan, 0, aux_plan.Length);
                                    aux_w.Close();
                                }
                            }
                            else
                            {
                                text = capture_aux;
                            }
                        }

                        var metodo = new dtoExam.ResultCapture.MethodExam();
                        // Referenced analytes match their candidates on id_exam_method_main,
                        // others on id_exam_method, because the candidate list came from different
                        // exams in the two cases.
                        if (analito.id_analyte_references != null)
                        {
                            metodo = methods.Where(x => x.id_exam_method == item.id_exam_method_main).FirstOrDefault();
                        }
                        else
                        {
                            metodo = methods.Where(x => x.id_exam_method == item.id_exam_method).FirstOrDefault();

                        }
                        // Without a matching method nothing is saved for the item and it is left
                        // out of the result.
                        if (metodo != null)
                        {
                            // A non-empty sub_id marks a curve sample; Convert.ToInt32 turns it
                            // into number_sampling, and non-numeric text throws.
                            if (item.sub_id != null && item.sub_id.Length > 0)
                            {
                                // The filter mirrors how the row would be stored: number is
                                // compared only when neither a precoded text nor a text is set,
                                // otherwise it must be null. Resubmitting the same value, sample
                                // and method therefore adds nothing.
                                var aux = await this._context.WorkOrderExamAnalyte
                                    .Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result &&
                                        x.id_analyte == item.id &&
                                        x.id_precoded_text == (id_precoded_text == 0 ? null : (int?)id_precoded_text) &&
                                        x.number == (id_precoded_text == 0 && text == "" ? (float?)number : null) &&
                                        x.text == text &&
                                        x.is_curve == true &&
                                        x.number_sampling == Convert.ToInt32(item.sub_id) &&
                                        x.id_method == metodo.id_method &&
                                        x.id_app_code_or_method_exam == metodo.id_exam_method)
                                    .OrderByDescending(x => x.id_work_order_exam_analyte)
                                    .FirstOrDefaultAsync();
                                // The existing check goes against any older row with the same
                                // values, not only the newest, so switching a sample back to an
                                // earlier value adds no row.
                                if (aux == null)
                                {
                                    new_analisis_exam = new WorkOrderExamAnalyte()
                                    {
                                        id_work_order_exam_result = newWorkOrderExamResult.id_work_order_exam_result,
                                        id_analyte = item.id,
                                        id_precoded_text = id_precoded_text != 0 ? id_precoded_text : null,
                                        number = id_precoded_text != 0 || text != "" ? null : number,
                                        text = text,
                                        id_user = id_user,
                                        is_curve = true,
                                        number_sampling = Convert.ToInt32(item.sub_id)
                                        ,
                                        id_method = metodo.id_method
                                        ,
                                        id_app_code_or_method_exam = metodo.id_exam_method
                                    };
                                    this._context.WorkOrderExamAnalyte.Add(new_analisis_exam);
                                    await this._context.SaveChangesAsync();
                                    result.Add(item);
                                }
                            }
                            else
                            {
                                // Ordinary values keep a history: a new row is added only when the
                                // capture differs from the newest stored row of this analyte, so
                                // the last row is always the current value.
                                var analisis_result = new WorkOrderExamAnalyte();

                                // Numeric captures compare precoded text, number and method but
                                // not the text column.
                                if (id_precoded_text == 0 && text == "")
                                {
                                    var analisis_list = await this._context.WorkOrderExamAnalyte
                                        .Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result &&
                                            x.id_analyte == item.id)
                                        .OrderByDescending(x => x.id_work_order_exam_analyte)
                                        .ToListAsync();
                                    // Take(1) keeps only the newest row; the Where filters repeat
                                    // the query's own conditions.
                                    var last_result = analisis_list.Take(1)
                                        .Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result)
                                        .Where(x => x.id_analyte == item.id)
                                        .FirstOrDefault();
                                    if (last_result != null)
                                    {
                                        double last_number = 0;
                                        // The stored number is passed through
                                        // format_result_analyte_number with the analyte's integers
                                        // and decimals and parsed back, so the comparison uses the
                                        // stored value in its formatted form. float.Parse uses the
                                        // current culture.
                                        if (last_result.number != null && analito.AnalyteNumber != null)
                                        {
                                            last_number = float.Parse(ExamService.format_result_analyte_number(analito.AnalyteNumber.integers, analito.AnalyteNumber.decimals, last_result.number.ToString()));
                                        }
                                        // If the newest row has no number, the comparison null ==
                                        // number is false and a new row is added. The float
                                        // capture is widened to double for the comparison.
                                        analisis_result = last_result.id_precoded_text == (id_precoded_text != 0 ? id_precoded_text : (int?)null) &&
                                            (last_result.number != null ? (double?)last_number : last_result.number) == number &&
                                            last_result.id_method == metodo.id_method &&
                                            last_result.id_app_code_or_method_exam == metodo.id_exam_method
                                            ? last_result : null;
                                    }
                                    else
                                    {
                                        analisis_result = null;
                                    }
                                }
                                else
                                {
                                    // Same newest-row lookup as the numeric branch.
                                    var analisis_list = await this._context.WorkOrderExamAnalyte
                                        .Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result &&
                                            x.id_analyte == item.id)
                                        .OrderByDescending(x => x.id_work_order_exam_analyte)
                                        .ToListAsync();
                                    var last_result = analisis_list.Take(1)
                                        .Where(x => x.id_work_order_exam_result == newWorkOrderExamResult.id_work_order_exam_result)
                                        .Where(x => x.id_analyte == item.id)
                                        .FirstOrDefault();
                                    if (last_result != null)
                                    {
                                        double last_number = 0;
                                        if (last_result.number != null)
                                        {
                                            // Here AnalyteNumber is used without a null check; it
                                            // is reached only when the newest row holds a number.
                                            last_number = float.Parse(ExamService.format_result_analyte_number(analito.AnalyteNumber.integers, analito.AnalyteNumber.decimals, last_result.number.ToString()));
                                        }
                                        // For precoded or text captures the number must be null on
                                        // both sides, and the text must match exactly, so a text
                                        // capture differing only in case counts as new.
                                        analisis_result = last_result.id_precoded_text == (id_precoded_text != 0 ? id_precoded_text : (int?)null) &&
                                            (last_result.number != null ? (double?)last_number : last_result.number) == (id_precoded_text != 0 || text != "" ? null : (double?)number) &&
                                            last_result.text == text &&
                                            last_result.id_method == metodo.id_method &&
                                            last_result.id_app_code_or_method_exam == metodo.id_exam_method
                                            ? last_result : null;
                                    }
                                    else
                                    {
                                        analisis_result = null;
                                    }
                                }


                                // A new value needs its reference range and alerts; these are
                                // computed from the patient unless the item already brings them.
                                if (analisis_result == null)
                                {
                                    var work_order_aux = await this._context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == saveCapture.id_work_order);
                                    var age_in_days = 0;
                                    var id_range_selected = 0;
                                    var mensaje_selected = "";
                                    if (work_order_aux.id_patient != null && work_order_aux.id_patient > 0)
                                    {
                                        var type = work_order_exam.exam.is_simple;
                                        age_in_days = 0;
                                        id_range_selected = 0;
                                        mensaje_selected = "";

                                        // Active ranges of this analyte for the chosen method,
                                        // matched on app code method for simple exams and on exam
                                        // method otherwise. Simple is taken from the work order
                                        // exam's own exam, even when the methods came from a
                                        // referenced analyte.
                                        var ages_ressult = this._context.AnalyteAgeGenderRanges.Where(x => (type == true ? x.id_app_code_method == metodo.id_exam_method : x.id_exam_method == metodo.id_exam_method) && x.id_analyte == item.id && x.is_active == true).ToList();

                                        AnalyteAgeGenderRange rango_seleccionado = new AnalyteAgeGenderRange();

                                        // The first active range is the fallback when no age and
                                        // gender test matches; with no ranges it is null and no
                                        // range is stored.
                                        rango_seleccionado = ages_ressult.Count > 0 ? ages_ressult.FirstOrDefault() : null;

                                        var patient_select = this._context.Patients.Where(x => x.id_patient == work_order_aux.id_patient).First();
                                        // The patient's age from get_age is compared with
                                        // days_from and days_to below; First throws if the patient
                                        // row is missing.
                                        var age_patient = ExamService.get_age(patient_select.birthday);

                                        var gender_id = patient_select.id_gender;

                                        // The two tests accept ages from days_from to days_to
                                        // inclusive at both ends, with a null id_gender matching
                                        // any gender, and a later match overrides an earlier one.
                                        // Example: ranges 0 to 30 and 30 to 365 with age 30: the
                                        // first range matches the second test, then the second
                                        // range matches the first test and wins.
                                        foreach (var range in ages_ressult)
                                        {
                                            if ((age_patient >= range.days_from && age_patient < range.days_to) && (range.id_gender != null ? range.id_gender == gender_id : true))
                                            {
                                                rango_seleccionado = range;
                                            }
                                            if ((age_patient > range.days_from && age_patient <= range.days_to) && (range.id_gender != null ? range.id_gender == gender_id : true))
                                            {
                                                rango_seleccionado = range;
                                            }
                                        }
                                        if (rango_seleccionado != null)
                                        {
                                            // Despite its name, age_in_days receives the selected
                                            // range's id, which is what gets stored as
                                            // id_analyte_age_gender_range.
                                            age_in_days = rango_seleccionado.id_analyte_age_gender_range;
                                            // The first active numeric alert of the range supplies
                                            // one id. All active text alert ids are joined into a
                                            // bracketed list, so ids 3 and 7 become "[3, 7]".
                                            var numeric_alerts = this._context.AnalyteNumberAlerts.Where(x => x.id_analyte_age_gender_range == rango_seleccionado.id_analyte_age_gender_range && x.is_active == true).FirstOrDefault();
                                            var test_info = this._context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == rango_seleccionado.id_analyte_age_gender_range && x.is_active == true).Select(a => a.id_analyte_text_alert).ToList();
                                            if (numeric_alerts != null)
                                            {
                                                id_range_selected = numeric_alerts.id_analyte_number_alert;
                                            }
                                            if (test_info.Count > 0)
                                            {
                                                var idsTestInfo = String.Join(", ", test_info); // Combina los IDs en una cadena separada por comas
                                                mensaje_selected = $"[{idsTestInfo}]"; // Crea el JSON manualmente
                                            }
                                        }

                                    }

                                    // Range and alert values sent with the item win when positive
                                    // or non-empty; otherwise the computed ones are used. The
                                    // value columns follow the same rule as in the curve branch.
                                    new_analisis_exam = new WorkOrderExamAnalyte()
                                    {
                                        id_work_order_exam_result = newWorkOrderExamResult.id_work_order_exam_result,
                                        id_analyte = item.id,
                                        id_precoded_text = id_precoded_text != 0 ? id_precoded_text : null,
                                        number = id_precoded_text != 0 || text != "" ? null : number,
                                        text = text,
                                        id_user = id_user
                                        ,
                                        id_method = metodo.id_method
                                        ,
                                        id_app_code_or_method_exam = metodo.id_exam_method
                                        ,
                                        id_analyte_age_gender_range = item.id_analyte_age_gender_range > 0 ? item.id_analyte_age_gender_range : age_in_days,
                                        id_analyte_number_alert = item.id_analyte_number_alert > 0 ? item.id_analyte_number_alert : id_range_selected,
                                        ids_analyte_text_alerts = item.ids_analyte_text_alerts == null || item.ids_analyte_text_alerts == "" ? mensaje_selected : item.ids_analyte_text_alerts.ToString(),
                                    };
                                    this._context.WorkOrderExamAnalyte.Add(new_analisis_exam);
                                    await this._context.SaveChangesAsync();
                                    // The item is updated with what was stored, with null ids read
                                    // back as 0, so the returned list shows the range and alerts
                                    // the value was saved with.
                                    item.id_analyte_age_gender_range = new_analisis_exam.id_analyte_age_gender_range ?? 0;
                                    item.id_analyte_number_alert = new_analisis_exam.id_analyte_number_alert ?? 0;
                                    item.ids_analyte_text_alerts = new_analisis_exam.ids_analyte_text_alerts;
                                    result.Add(item);
                                }

                            }

                        }
                        else
                        {
                            // The first argument is used as a format string with no placeholders,
                            // so only the work order exam id is printed.
                            Console.WriteLine(work_order_exam.id_work_order_exam.ToString(), item.id.ToString(), item.id_exam_method);
                            Console.WriteLine("-------------");
                        }
                    }
                }
                mt.AddCheckpoint("R");
            }

            // The list is shared across all bacteria of the call, so each bacterium with an
            // antibiogram writes the JSON of every antibiogram seen so far. Example: bacteria A
            // then B with antibiograms store [A] on A's result row and [A,B] on B's.
            var antibiogram = new List<dtoExam.ResultCapture.AntibiogramModel>();

            foreach (var bacteria in saveCapture.bacteriums_capture)
            {
                mt.AddCheckpoint("S");
                // Bacteria name their work order exam directly; an id not found throws at the next
                // line.
                var work_order_exam_bacterium = await this._context.WorkOrderExam
                                .Include(x => x.exam)
                                .FirstOrDefaultAsync(x =>
                                x.id_work_order_exam == bacteria.id_work_order_exam);
                var exam_bacterium_result = new WorkOrderExamResult();
                exam_bacterium_result = await this._context.WorkOrderExamResult.Where(x => x.id_exam == work_order_exam_bacterium.id_exam && x.id_work_order_exam == work_order_exam_bacterium.id_work_order_exam).FirstOrDefaultAsync();

                if (exam_bacterium_result == null)
                {
                    exam_bacterium_result = new WorkOrderExamResult()
                    {
                        id_exam = work_order_exam_bacterium.id_exam,
                        id_exam_method = null,
                        id_app_code_method = null,
                        id_work_order_exam = work_order_exam_bacterium.id_work_order_exam
                    };
                    this._context.WorkOrderExamResult.Add(exam_bacterium_result);
                    await this._context.SaveChangesAsync();
                }
                mt.AddCheckpoint("T");
                var antibiogram_new = new dtoExam.ResultCapture.AntibiogramModel();
                // An empty or null antibiogram leaves the stored JSON as it was.
                if (bacteria.antibiogram != "" && bacteria.antibiogram != null)
                {
                    antibiogram_new = JsonConvert.DeserializeObject<dtoExam.ResultCapture.AntibiogramModel>(bacteria.antibiogram);
                    antibiogram.Add(antibiogram_new);
                    var finaldata = JsonConvert.SerializeObject(antibiogram);
                    exam_bacterium_result.antibiogram = finaldata;
                    await this._context.SaveChangesAsync();
                }
                mt.AddCheckpoint("U");
                var woea = new WorkOrderExamAnalyte();
                // A bacterium row is added only when no row with the same bacterium and quantity
                // text exists, also matching the identification test when one is given. Without a
                // test id, rows with any test count as existing.
                if (bacteria.id_mic_identification_test != null)
                {
                    woea = await this._context.WorkOrderExamAnalyte
                        .Where(x => x.id_work_order_exam_result == exam_bacterium_result.id_work_order_exam_result &&
                        x.id_mic_bacterium == bacteria.id_bacterium &&
                        x.id_mic_identification_test == bacteria.id_mic_identification_test &&
                        x.text == (bacteria.cantidad_unidades == "" ? bacteria.cantidad_texto : bacteria.cantidad_unidades)
                        )
                        .OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefaultAsync();
                }
                else
                {
                    woea = await this._context.WorkOrderExamAnalyte
                        .Where(x => x.id_work_order_exam_result == exam_bacterium_result.id_work_order_exam_result &&
                        x.id_mic_bacterium == bacteria.id_bacterium &&
                        x.text == (bacteria.cantidad_unidades == "" ? bacteria.cantidad_texto : bacteria.cantidad_unidades)
                        )
                        .OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefaultAsync();
                }

                mt.AddCheckpoint("V");
                if(woea==null)
                {
                    // Bacterium rows are never curve samples and carry no analyte or method ids.
                    var woea_base_new = new WorkOrderExamAnalyte()
                    {
                        id_work_order_exam_result =
                                exam_bacterium_result.id_work_order_exam_result,
                        id_mic_bacterium = bacteria.id_bacterium,
                        id_user = id_user,
                        text = (bacteria.cantidad_unidades == "" ?bacteria.cantidad_texto:bacteria.cantidad_unidades),
                        is_curve = false,
                        id_mic_identification_test = bacteria.id_mic_identification_test
                    };
                    this._context.WorkOrderExamAnalyte.Add(woea_base_new);
                    await this._context.SaveChangesAsync();
                }
                mt.AddCheckpoint("W");

            }
            mt.AddCheckpoint("X");
            // Only an order still at status 1 moves to status 2; orders at any other status are
            // left as they are and get no log.
            var work_order = await this._context.WorkOrder
                .FirstOrDefaultAsync(x => x.id_work_order == saveCapture.id_work_order);
            mt.AddCheckpoint("Y");
            if (work_order != null && work_order.id_estatus_order == 1)
            {
                work_order.id_estatus_order = id_estatus;
                await this._context.SaveChangesAsync();
                // The status change is saved before the log row, and the log is then saved with
                // the synchronous SaveChanges.
                work_order_logs = new WorkOrderLogs()
                {
                    id_work_order = saveCapture.id_work_order,
                    id_estatus = id_estatus,
                    id_user = id_user
                };
                this._context.Work_Order_Logs.Add(work_order_logs);
                this._context.SaveChanges();
            }
            mt.AddCheckpoint("Z");
            // Timing data is written to Storage/Analysis, with a timestamped name, only when
            // Server:UrlHost in configuration equals this one value.
            if (this._config["Server:UrlHost"] == "https://lab-app.example")
                mt.Save("exam_save", "yyyyMMdd-HHmmss", Path.Combine("Storage", "Analysis"));

            // Only analyte items appear in the result; bacteria are never reported back.
            return result;
        }
    }
}
