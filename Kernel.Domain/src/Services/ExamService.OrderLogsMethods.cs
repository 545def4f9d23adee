/*
 * Recomputes a work order's status from the statuses of its exams and logs the result, and points
 * an ordered exam and its result row at a chosen method. updatelogsworkorder loads the order and
 * reads a comma-separated config list to see whether statuses 6 and 10 are enabled. It counts the
 * order's non-cancelled exams, then picks a final status by the requested code; for 17 it hands
 * off to desvalidateWorkOrder. The two method-update routines look up an ExamMethod, or an
 * AppCodeMethod as fallback, and copy its ids onto the exam and its result. Every method works
 * through the shared _context and saves after each change, so earlier writes stay committed if a
 * later step throws.
 */
using Kernel.Data;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Created once for the type and shared by every ExamService instance.
        /// </summary>
        static IFromFileUtility fromFileUtility = new IFromFileUtility();

        /// <summary>
        /// The requested status is only a hint: the stored status comes from counting exams. An
        /// unknown order throws KernelNotFoundException before anything is written.
        /// </summary>
        public async Task updatelogsworkorder(int id_status_order, int id_work_order, int id_user) {
            int id_status_final = 0;

            WorkOrderLogs workorderlog = null;

            WorkOrder work_order = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order).FirstOrDefaultAsync();

            if (work_order == null) {
                throw new KernelNotFoundException("No Existe la Orden de trabajo");
            }

            bool liberado = false;
            bool autorizado = false;

            // The configured value is split on commas without trimming, so an entry such as " 6"
            // with a space would not match the tests below.
            var release_status = _config["Release_status:ids_release_status"].Split(',');

            // A "10" entry enables the authorized outcome and a "6" entry enables the released
            // outcome; for example "6,10" sets both flags.
            var v_aut = release_status.Where(x => x == "10").FirstOrDefault();
            var v_lib = release_status.Where(x => x == "6").FirstOrDefault();

            if (v_aut != null)
            {
                autorizado = true;
            }

            if (v_lib != null)
            {
                liberado = true;
            }

            // This count of every non-cancelled exam is the denominator for each "all exams are at
            // status X" test below.
            List<WorkOrderExam> work_order_exams_total = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado).ToListAsync();

            // Starting from the current status means codes 7, 8, 9, 13 and 15, and any case whose
            // test fails, leave the order's status unchanged.
            id_status_final = work_order.id_estatus_order;
            switch(id_status_order) {
                case 1://Pendiente 
                    id_status_final = 1;
                    break;

                case 2://Recibida 
                    // Any single exam at 1, 2, 14, 16 or 17 is enough to mark the order received.
                    var validExams = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order)
                        .Where(x => x.id_estatus_exam == 1 || x.id_estatus_exam == 2 || x.id_estatus_exam == 17 || x.id_estatus_exam == 14 || x.id_estatus_exam == 16)
                        .ToListAsync();
                    if (validExams.Count() > 0) {
                        id_status_final = 2;
                    }
                    break;

                case 3://En Proceso 
                    // Any exam outside that early set and not at 20 marks the order in process.
                    var validProcessExams = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam != 1
                        && x.id_estatus_exam != 2 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20)
                        .ToListAsync();

                    if (validProcessExams.Count() > 0) {
                        id_status_final = 3;
                    }
                    break;

                case 4://Validadas 
                    //operacion para encontrar exam con estaus 4
                    var validadas = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam == 4).ToListAsync();

                    // Needs at least one exam and every counted exam validated; with 3 exams of
                    // which 2 are at 4, the status is left as it was.
                    if (validadas.Count() > 0 && validadas.Count() == work_order_exams_total.Count()) {
                        id_status_final = 4;
                    }
                    break;

                case 5: //En Captura
                    // Exams at 5 or above, ignoring 14, 16, 17 and 20. Some but not all of them
                    // means capture is in progress.
                    var valid_captura = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order)
                        .Where(x => x.id_estatus_exam >= 5 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                    if (valid_captura.Count() > 0)
                    {
                        if (valid_captura.Count() != work_order_exams_total.Count())
                        {
                            id_status_final = 5;
                        }
                        else
                        {
                            //validar que solo tenga exams no procesos
                            if (liberado)
                            {
                                // With release enabled, the order becomes 6 only when every
                                // counted exam is at 6 or later.
                                var example = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order)
                                    .Where(x => x.id_estatus_exam >= 6 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                                if (example.Count() == work_order_exams_total.Count())
                                    id_status_final = 6;
                                else
                                    id_status_final = 5;
                            }
                            // This check runs after the release check and overrides it when both
                            // flags are on. For example, with 4 exams all at 6, release sets 6,
                            // then the count of exams past 6 is 0, not 4, so the status falls back
                            // to 5. With neither flag on, the status stays as it was.
                            if (autorizado)
                            {
                              
                                var example2 = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order)
                                    .Where(x => x.id_estatus_exam > 6 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                                if (example2.Count() == work_order_exams_total.Count())
                                    id_status_final = 10;
                                else
                                    id_status_final = 5;
                            }
                        }
                    }
                    break;
                case 6: //Liberadas
                    // The order counts as released only when every counted exam is exactly at 6
                    // and release is enabled. If some but not all are at 6 it drops to 5, and if
                    // none are it stays unchanged.
                    var validsliberadas = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam == 6 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                    if (validsliberadas.Count() > 0)
                    {
                        if (validsliberadas.Count() == work_order_exams_total.Count())
                        {
                            if (liberado)
                                id_status_final = 6;
                            else
                                id_status_final = 5;
                        }
                        else
                        {
                            id_status_final = 5;
                        }
                    }
                    break;
                case 10: //Autorizadas
                    // The authorized flag from config is not checked here; the test is only
                    // whether all, some or none of the exams are at 10.
                    var example10 = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam == 10 && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                    if (example10.Count() > 0)
                    {
                        if (example10.Count() == work_order_exams_total.Count())
                        {
                            id_status_final = 10;
                        }
                        else
                        {
                            id_status_final = 5;
                        }
                    }

                    break;
                case 17: //En repeticion validar si la orden tiene algun examen liberado en caso de que no invalidarla
                    // Passes the non-cancelled count so the helper can tell whether every exam is
                    // in repetition.
                    id_status_final = await desvalidateWorkOrder(17, id_work_order, work_order_exams_total.Count());
                    break;
                case 7: //Reporte
                    break;
                case 8:// Resultados
                    break;
                case 9: //Por Entregar
                    break;
                case 13:// Entregada
                    break;
                case 15:
                    break;
                default:
                    // Any code not listed, such as 11 or 12, forces status 5.
                    id_status_final = 5;
                    break;
            }
            // The log records the computed status, not the requested one.
            workorderlog = new WorkOrderLogs
            {
                id_work_order = id_work_order,
                id_estatus = id_status_final,
                id_user = id_user
            };

            // The log row is committed in its own save before the order's status is changed.
            _context.Work_Order_Logs.Add(workorderlog);
            _context.SaveChanges();

            // work_order was loaded through the context, so setting the field and saving updates
            // the stored order.
            work_order.id_estatus_order = id_status_final;
            _context.SaveChanges();

        }

        /// <summary>
        /// Returns 2 (received) or 5 (in capture). If every counted exam is in repetition the order
        /// goes back to 2. Otherwise it stays at 5 only if some exam has reached status 6, 7, 8, 9,
        /// 10, 13, 15 or 18.
        /// </summary>
        private async Task<int> desvalidateWorkOrder(int id_status_order, int id_work_order, int total)
        {
            int id_status_final = 5;

            // updatelogsworkorder passes 17, so it always takes this branch.
            if (id_status_order == 17)
            {
                var repeticiones = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order)
                    .Where(x => x.id_estatus_exam == 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                if (repeticiones.Count() > 0)
                {
                    // Example: with total 3 and all 3 exams at 17 the result is 2; with one at 17
                    // and another at 6 the result is 5.
                    if (repeticiones.Count() == total)
                    {
                        id_status_final = 2;
                    }
                    else
                    {
                        // Because && binds tighter than ||, the trailing exclusions attach only to
                        // the 18 test; the query still matches exactly the exams at 6, 7, 8, 9,
                        // 10, 13, 15 or 18.
                        var procesos = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).
                              Where(x => x.id_estatus_exam == 6 || x.id_estatus_exam == 7 || x.id_estatus_exam == 8 || x.id_estatus_exam == 9 || x.id_estatus_exam == 10 || x.id_estatus_exam == 13 || x.id_estatus_exam == 15 || x.id_estatus_exam == 18
                            && x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                        if (procesos.Count() > 0)
                        {
                            id_status_final = 5;
                        }
                        else
                        {
                            id_status_final = 2;
                        }
                    }
                }
                else
                {
                    // With no exam in repetition, the same progress test decides between 5 and 2.
                    var process = await _context.WorkOrderExam.Where(x => x.id_work_order == id_work_order).Where(x => x.id_estatus_exam == 6 || x.id_estatus_exam == 7 || x.id_estatus_exam == 8 || x.id_estatus_exam == 9 || x.id_estatus_exam == 10 || x.id_estatus_exam == 13 || x.id_estatus_exam == 15 || x.id_estatus_exam == 18)
                        .Where(x => x.id_estatus_exam != 17 && x.id_estatus_exam != 14 && x.id_estatus_exam != 16 && x.id_estatus_exam != 20).ToListAsync();

                    if (process.Count() > 0)
                    {
                        id_status_final = 5;
                    }
                    else
                    {
                        id_status_final = 2;
                    }
                }
            }
            else
            {
                id_status_final = 5;
            }

            return id_status_final;

        }

        /// <summary>
        /// Switches the exam to its active first-option method and returns that method's app-code
        /// id. It returns 0 when the exam or such a method is missing, when there is no result row,
        /// or when the method has no app-code id. Without a result row, the exam's method is still
        /// changed and saved before 0 is returned.
        /// </summary>
        public async Task<int> UpdateMethodExam(int id_work_order_exam) {

            int id_method_select = 0;
            WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
            if (work_order_exam != null) {
                ExamMethod method_exam = await _context.ExamMethods.Where(x => x.id_exam == work_order_exam.id_exam).Where(x => x.firstOption == true).Where(x => x.is_active == true).FirstOrDefaultAsync();
                if (method_exam == null) {
                    return id_method_select;
                }
                work_order_exam.id_exam_method = method_exam.id_exam_method;
                _context.SaveChanges();

                WorkOrderExamResult work_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();

                if (work_exam_result != null) {
                    // Keeps the result row on the same method as the exam it belongs to.
                    work_exam_result.id_exam_method = method_exam.id_exam_method;
                    work_exam_result.id_app_code_method = method_exam.id_app_code_method;

                    _context.SaveChanges();

                    // Only the first analyte row linked to the result is found, so at most one row
                    // is removed per call.
                    WorkOrderExamAnalyte analyte = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_exam_result.id_work_order_exam_result).FirstOrDefaultAsync();

                    if (analyte != null) {
                        _context.WorkOrderExamAnalyte.Remove(analyte);
                        await _context.SaveChangesAsync();

                    }


                    id_method_select = method_exam.id_app_code_method ?? 0;
                }
            }

            return id_method_select;
        }

        /// <summary>
        /// Applies a caller-chosen method or app code to an exam and its result. It does nothing
        /// when the exam, or both lookups, find no match.
        /// </summary>
        public async Task UpdateMethodExamWOWR(int id_work_order_exam, int id_exam_method) {
            // The exam navigation is loaded because its is_simple flag decides how the incoming id
            // is read.
            WorkOrderExam work_order_exam = await _context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();

            if (work_order_exam != null) {
                // The id is read as an app-code id only for a simple exam with a non-zero id; for
                // example, a simple exam with id 0, or any non-simple exam, is matched by
                // exam-method id.
                bool is_appcode = work_order_exam.exam.is_simple == false ? false : (id_exam_method == 0 ? false : true);

                // is_appcode is a captured local, so the conditional filter picks which column is
                // compared against id_exam_method.
                ExamMethod method_exam = await _context.ExamMethods.Where(x => x.id_exam == work_order_exam.id_exam)
                        .Where(x=> is_appcode == false ? x.id_exam_method == id_exam_method : x.id_app_code_method == id_exam_method).FirstOrDefaultAsync();

                if (method_exam != null) {
                    work_order_exam.id_exam_method = method_exam.id_exam_method;
                    _context.SaveChanges();

                    WorkOrderExamResult work_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
                    if (work_exam_result != null) {
                        work_exam_result.id_exam_method = method_exam.id_exam_method;
                        // When the id is not an app code, the exam-method id is stored in the
                        // app-code column as well.
                        work_exam_result.id_app_code_method = is_appcode ? method_exam.id_app_code_method : method_exam.id_exam_method;

                        _context.SaveChanges();
                    }

                }
                else {

                    // Fallback when no ExamMethod matches: the id is looked up as an
                    // AppCodeMethod, and its id goes into the exam's and the result's method
                    // columns.
                    AppCodeMethod app_codes = await _context.AppCodeMethods.Where(x => x.id_app_code_method == id_exam_method).FirstOrDefaultAsync();

                    if (app_codes != null) {

                        work_order_exam.id_exam_method = app_codes.id_app_code_method;
                        _context.SaveChanges();

                        WorkOrderExamResult work_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
                        if (work_exam_result != null) {
                            work_exam_result.id_exam_method = app_codes.id_app_code_method;
                            work_exam_result.id_app_code_method = app_codes.id_app_code_method;
                            _context.SaveChanges();

                        }

                    }
                }
            }
        }

    }
}
