/*
 * Builds the result-capture views for exams on a work order and stores imagenology documents, all
 * through the shared EF Core `_context`. GetAnalytesFromCurve copies each analyte once per curve
 * time point and fills each copy from its stored WorkOrderExamAnalyte rows. It also writes the
 * selected method onto the ExamCapture passed in. GetPrecodedTexts and GetAvailablesPrecodedText
 * return the precoded text options for an analyte. SaveCaptureResultsImagenology makes sure a
 * WorkOrderExamResult exists, writes any uploaded PDF with fromFileUtility, and then adds or
 * repoints the non-interface imagenology record.
 */
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Método que envía el result del anaylito desde la curva seleccionambe
        /// </summary>
        /// <returns></returns>
        public async Task<List<AnalyteCapture>> GetAnalytesFromCurve(int id_exam, int id_work_order_exam, bool is_simple,
            List<CurveViewModel> _curve_view_model, ExamCapture _exam_capture, List<AnalyteCapture> _list_analyte_capture)
        {
            // The result has one entry per curve point for each analyte, grouped by curve. For
            // example, 3 curve times and 4 analytes give 12 entries: the 4 analytes for the first
            // time, then the 4 for the next.
            List<AnalyteCapture> new_list_analyte_capture = new List<AnalyteCapture>();
            // An empty curve list returns an empty result whatever analytes are passed. Each curve
            // and analyte pair runs its own database query, so the number of round trips grows as
            // curves × analytes.
            foreach (var _curve in _curve_view_model)
            {
                foreach (var _analyte in _list_analyte_capture)
                {
                    // The copy takes only configuration fields; capture, validation and capturer
                    // data are filled below from the database. sub_id holds the curve time value.
                    // The query matches it against the text of number_sampling when it is
                    // non-empty, and otherwise takes every row for the analyte in this work order
                    // exam. Rows come newest id first, so FirstOrDefault below is the latest
                    // capture.
                    AnalyteCapture new_analyte_curve = new AnalyteCapture
                    {
                        id_analyte = _analyte.id_analyte,
                        id_analyte_references = _analyte.id_analyte_references,
                        id_analyte_group = _analyte.id_analyte_group,
                        id_type_analyte = _analyte.id_type_analyte,
                        name = _analyte.name,
                        code = _analyte.code,
                        name_group = _analyte.name_group,
                        id_unit = _analyte.id_unit,
                        id_unit_to = _analyte.id_unit_to,
                        name_type_analyte = _analyte.name_type_analyte,
                        name_analyte_group = _analyte.name_analyte_group,
                        integers = _analyte.integers,
                        decimals = _analyte.decimals,
                        name_unit = _analyte.name_unit,
                        name_unit_to = _analyte.name_unit_to,
                        compute = _analyte.compute,
                        replace = _analyte.replace,
                        required = _analyte.required,
                        auto_select = _analyte.auto_select,
                        sub_id = _curve.time.value
                    };
                    // Realizamos la comparación para esa sub-muestra obteniendo el resultado, que se coloca a nivel de muestra.
                    List<WorkOrderExamAnalyte> list_exam_analyte_curve_capture = await _context.WorkOrderExamAnalyte.OrderByDescending(x => x.id_work_order_exam_analyte)
                    .Where(x => new_analyte_curve.sub_id != null && new_analyte_curve.sub_id.Length > 0 ? x.id_analyte == _analyte.id_analyte && x.number_sampling.ToString() == new_analyte_curve.sub_id
                        && x.WorkOrderExamResult.id_work_order_exam == id_work_order_exam : x.id_analyte == _analyte.id_analyte
                        && x.WorkOrderExamResult.id_work_order_exam == id_work_order_exam).Include(x => x.User).Include(x => x.UserValidation)
                        .Include(x => x.WorkOrderExamResult).ThenInclude(wr => wr.Exam).ToListAsync();
                    //Agregando los datos del result a los analitos de la curva
                    if (list_exam_analyte_curve_capture.Count > 0)
                    {
                        #region Capture Config
                        //Datos detalle del result principal
                        //****Se prepara el result capturado en el modelo "CAPTURA"
                        var capture = list_exam_analyte_curve_capture.Select(x => new ExamAnalyteCapture
                        {
                            id_user = x.id_user,
                            id_exam_method = x.id_method ?? (x.WorkOrderExamResult.Exam.is_simple ? x.WorkOrderExamResult.id_app_code_method : x.WorkOrderExamResult.id_exam_method) ?? x.id_app_code_or_method_exam,
                            is_interface = x.is_interface,
                            id_precoded_text = x.id_precoded_text,
                            number = x.number,
                            text = x.text,

                            comments = x.comments == null ? "" : x.comments,
                            print_chart = x.print_chart
                        }).FirstOrDefault();
                        //Datos generales del analito
                        if (capture != null)
                        {
                            // The copy counts as captured only when a number, text or precoded
                            // text id exists. Comments or print_chart alone leave isCaptured and
                            // capture unset.
                            if (capture.number != null || capture.text != null || capture.id_precoded_text != null)
                            {
                                new_analyte_curve.isCaptured = true;
                                new_analyte_curve.capture = capture;
                            }

                            // The method id comes from the latest row's id_method. If that is null
                            // it falls back to the result's app code method or exam method, chosen
                            // by that exam's own is_simple flag, and then to
                            // id_app_code_or_method_exam. The is_simple parameter only decides
                            // whether this value is used at all.
                            if (is_simple)
                            {
                                _exam_capture.method_selected = capture.id_exam_method;
                            }
                            else
                            {
                                // Non-simple exams take the method from the first
                                // WorkOrderExamResult of the work order exam. This runs inside
                                // both loops, so method_selected ends up holding the value written
                                // for the last analyte that had captures.
                                var workOrderExamResult = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
                                _exam_capture.method_selected = workOrderExamResult.id_exam_method;
                            }
                        }
                        //****Se prepara el result capturado para validación
                        new_analyte_curve.userValidate = null;
                        // Validation data comes from the latest row only. result_capture prefers
                        // the precoded text id, then the number, then the text. For example, a row
                        // with id_precoded_text 5 and number 2.1 yields "5". Dates use a 12-hour
                        // clock with AM/PM.
                        var validate = list_exam_analyte_curve_capture.Select(x => new UserCapture
                        {
                            id_work_order_exam_analyte = x.id_work_order_exam_analyte,
                            username = x.UserValidation != null ? x.UserValidation.username : "",
                            full_name = x.UserValidation != null ? x.UserValidation.name + " " + x.UserValidation.paternal_surname
                              + " " + x.UserValidation.maternal_surname : "",
                            date_capture = x.date_validation != null ? x.date_validation.Value.ToString("dd/MM/yyyy hh:mm tt") : null,
                            result_capture = x.id_precoded_text != null ? x.id_precoded_text.ToString() : x.number != null ? x.number.ToString() : x.text
                        }).FirstOrDefault();
                        // userValidate stays null, as reset just above, unless the latest row
                        // carries a validation date.
                        if (validate.date_capture != null)
                        {
                            new_analyte_curve.userValidate = validate;
                        }

                        //Datos detalle de capturistas
                        var userCaptureList = list_exam_analyte_curve_capture.Select(x => new UserCapture
                        {
                            id_work_order_exam_analyte = x.id_work_order_exam_analyte,
                            username = x.User != null ? x.User.username : "",
                            full_name = x.User != null ? x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname : "",
                            date_capture = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                            result_capture = x.id_precoded_text != null ? x.id_precoded_text.ToString() : x.number != null ? x.number.ToString() : x.text
                        }).ToList();
                        // usersCapture keeps every matched row, newest first, so the full capture
                        // history for this sub-sample is shown, not just the latest.
                        new_analyte_curve.usersCapture = userCaptureList;
                        #endregion
                    }

                    // Analytes with no stored rows are still added, without capture, validation or
                    // capturer data.
                    new_list_analyte_capture.Add(new_analyte_curve);
                }
            }

            return new_list_analyte_capture;
        }

        /// <summary>
        /// Método que maneja la captura de los textos precodificados
        /// </summary>
        /// <param name="id_analyte"></param>
        /// <returns></returns>
        public async Task<List<PrecodedTextCapture>> GetPrecodedTexts(int id_analyte)
        {
            //Obtenemos el tipo de textos precodificados
            var type_precoded_text = await _context.AnalytePrecodedTexts.Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
            // When the analyte has no precoded text type, an empty list is returned instead of
            // null. Otherwise every text of that type is returned, ordered by order_precoded_text.
            if (type_precoded_text == null)
            {
                return new List<PrecodedTextCapture>();
            }

            //Retornamos los textos precodificados
            return await _context.PrecodedTexts.OrderBy(x => x.order_precoded_text).Where(x => x.id_type_precoded_text == type_precoded_text.id_type_precoded_text)
                .Select(x => new PrecodedTextCapture { id_precoded_text = x.id_precoded_text, text = x.text }).ToListAsync();
        }
        //Método para obtener los textos precodificados
        public async Task<List<PrecodedTextCapture>> GetAvailablesPrecodedText(int id_analyte)
        {
            //Obtenemos el análito amigo
            var analito = await _context.Analytes.FindAsync(id_analyte);
            // Unlike GetPrecodedTexts, this limits the result to the texts listed as available for
            // the analyte's configuration. When the analyte has a reference analyte, the reference
            // analyte's configuration is used instead of its own.
            List<PrecodedTextCapture> availablePrecodedText = new List<PrecodedTextCapture>();
            //Obtenemos el tipo de textos precodificados
            var type_precoded_text = await _context.AnalytePrecodedTexts.Where(x => x.id_analyte == (analito.id_analyte_references != null ? analito.id_analyte_references : id_analyte)).FirstOrDefaultAsync();
            //Si el analito tiene disponibles textos precodificados
            if (type_precoded_text != null)
            {
                //Se obtienen los textos precodificados disponibles
                var analytePrecodedTextAvailable = await _context.AnalytePrecodedTextAvailables.Where(x => x.id_analyte_precoded_text == type_precoded_text.id_analyte_precoded_text).ToListAsync();
                // One query runs per available entry. The list follows the order in which the
                // available rows are returned, since no ordering is applied.
                foreach (var item in analytePrecodedTextAvailable)
                {

                    var precodedText = await _context.PrecodedTexts.Where(x => x.id_precoded_text == item.id_precoded_text).FirstOrDefaultAsync();
                    // Available entries that point at a missing precoded text are skipped
                    // silently.
                    if (precodedText != null)
                    {
                        availablePrecodedText.Add(new PrecodedTextCapture
                        {
                            id_precoded_text = precodedText.id_precoded_text,
                            text = precodedText.text
                        });
                    }
                }
            }

            // The result is empty when no precoded text type is configured for the analyte or its
            // reference analyte.
            return availablePrecodedText;
        }

        /// <summary>
        /// Returns an age in days, not years: the day count is rounded down to whole 365-day years
        /// once the person is at least a year old. For example, 100 days gives 100, 400 days gives
        /// 365 and 800 days gives 730. Because total_days / 365 is integer division, Truncate does
        /// not change the value. A future dob gives a negative day count of less than a year, which
        /// is returned unchanged.
        /// </summary>
        public static int get_age(DateTime dob)
        {
            TimeSpan ts = DateTime.Now - dob;
            int total_days = ts.Days;
            double total_year = total_days / 365;
            total_year = System.Math.Truncate(total_year);
            if (total_year == 0)
            {
                return total_days;
            }
            return (int)(total_year * 365);
        }

        /// <param name="saveCaptureImagenology"></param>
        /// <param name="id_user"></param>
        /// <returns></returns>
        public async Task SaveCaptureResultsImagenology(saveCaptureImagenology saveCaptureImagenology, int
            id_user)
        {
            // This instance is replaced by the query below; the work order exam is found by the
            // work order id and exam id from the request.
            WorkOrderExamResult newWorkOrderExamResult = new WorkOrderExamResult();
            //Obtenemos el WorkOrder exam
            var work_order_exam = await _context.WorkOrderExam.Include(x => x.workOrder).Include(x => x.exam)
                .Where(x => x.id_work_order == saveCaptureImagenology.id_work_order && x.id_exam == saveCaptureImagenology.id_exam)
                .FirstOrDefaultAsync();
            //Obtenemos el result examen
            newWorkOrderExamResult = await _context.WorkOrderExamResult.
                Where(x => x.id_exam == saveCaptureImagenology.id_exam && x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
            // The result is created and saved at once so that its generated
            // id_work_order_exam_result exists before the lookup and insert below use it as a
            // foreign key.
            if (newWorkOrderExamResult == null)
            {
                //Agregamos la captura
                newWorkOrderExamResult = new WorkOrderExamResult
                {
                    id_exam = saveCaptureImagenology.id_exam,
                    id_exam_method = null,
                    id_app_code_method = null,
                    id_work_order_exam = work_order_exam.id_work_order_exam
                };
                _context.WorkOrderExamResult.
                    Add(newWorkOrderExamResult);
                await _context.SaveChangesAsync();
            }
            //Optenemos el archivo
            WorkOrderExamImagenology resultImage = new WorkOrderExamImagenology();
            // fileName stays empty when no bytes were uploaded, and the code below relies on that
            // to tell "no new file" apart.
            string fileName = "";
            if (saveCaptureImagenology.capture != null &&
                saveCaptureImagenology.capture.Length > 0)
            {
                // The name returned by loadPdf is stored as the document. The name is built from
                // the "imagenology-" prefix and the work order's nim, under the
                // Storage/ExternalDocuments folders.
                fileName = fromFileUtility.loadPdf(saveCaptureImagenology.capture, "imagenology-" +
                    work_order_exam.workOrder.nim, new[] { "Storage", "ExternalDocuments" });
            }
            //Verificamos si ya existe un analito activo para desactivarlo
            var job_order = await _context.WorkOrderExamImagenology.OrderByDescending(x => x.
            id_work_order_exam_imagenology).Where(x => x.id_work_order_exam_result ==
            newWorkOrderExamResult.id_work_order_exam_result && x.is_interface == false)
               .FirstOrDefaultAsync();
            // A new non-interface document is added only when none exists for this result;
            // otherwise the existing record is pointed at the newly written file, if any.
            if (job_order == null)
            {
                // A new record is marked as validated right away, by the same user who captured it
                // and at the current time. It may be saved with an empty document when no file was
                // uploaded.
                resultImage = new WorkOrderExamImagenology
                {
                    id_work_order_exam_result = newWorkOrderExamResult.id_work_order_exam_result,
                    id_user = id_user,
                    document = fileName,
                    is_interface = false,
                    id_user_validation = id_user,
                    date_validation = DateTime.Now
                };

                _context.WorkOrderExamImagenology.Add(resultImage);
                await _context.SaveChangesAsync();
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                // job_order is tracked by the context, so changing document and calling
                // SaveChangesAsync is enough to persist the change. No validation fields are
                // touched here.
                job_order.document = fileName;
                await _context.SaveChangesAsync();
            }

        }
    }
}
