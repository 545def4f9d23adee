/*
 * Records the release and validation of exams in a work order, and keeps each exam's status
 * history as a JSON list of ExamLog entries in one WorkOrderExamLog row per work-order exam.
 * ReleaseExam stamps a result row as released and checks whether the order's exams count as
 * released. It then passes status 6 to UpdateLogs and to updatelogsworkorder. UpdateLogs chooses
 * the status to record from the last history entry, appends it and copies it onto the
 * WorkOrderExam row. ValidateAnalyte appends its own status-4 entry without that check, recomputes
 * the work order's status from all its exams and stamps the analyte's validation fields.
 */
using Kernel.Domain.DTO.Configuration.ExamsLogs;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Returns true when the order's exams count as released, as decided in the two branches
        /// below, after this exam has been stamped. The logs are written whatever the result.
        /// </summary>
        public async Task<bool> ReleaseExam(ReleaseExam releaseExam, int id_user)
        {
            // Every branch below assigns 6 again, so UpdateLogs always receives 6 from this
            // method.
            int id_status_exam = 6;
            // The WorkOrderExam navigation is loaded because it is the only way this method
            // reaches the work order id. The lookup needs both the exam id and the work-order-exam
            // id to match.
            WorkOrderExamResult work_order_exam_result = await _context.WorkOrderExamResult.Include(x => x.WorkOrderExam)
                .Where(x => x.id_exam == releaseExam.id_exam)
                .Where(x => x.id_work_order_exam == releaseExam.id_work_order_exam)
                .FirstOrDefaultAsync();

            // The work order supplies results_partial, which picks the branch below, and the id
            // passed to the log methods.
            WorkOrder work_order = await _context.WorkOrder
                .Where(x => x.id_work_order == work_order_exam_result.WorkOrderExam.id_work_order)
                .FirstOrDefaultAsync();


            // The release stamp is saved before the loops below. Their per-exam queries then find
            // this exam with a release date.
            work_order_exam_result.release_date = DateTime.Now;
            work_order_exam_result.id_user = id_user;

            await _context.SaveChangesAsync();

            IEnumerable<WorkOrderExam> work_order_exams = await _context.WorkOrderExam
                .Where(x => x.id_work_order == work_order_exam_result.WorkOrderExam.id_work_order).ToListAsync();

            // Valida si ya se puede liberar la work order completa y si ya se puede
            // cambiar a estatus capturado
            bool is_released = true;
            int estatus_liberado = 6;
            // With partial results allowed, one released exam is enough. Example: an order of
            // three exams where only the exam stamped above has a release date returns true.
            if (work_order.results_partial)
            {
                // Starts false so that only a result row with a release date turns it back to
                // true. An order with no exams returns false.
                is_released = false;

                // Reads the WorkOrderExams collection of the loaded order; each exam's result row
                // is fetched separately by its work-order-exam id.
                foreach (var item in work_order.WorkOrderExams.ToList())
                {
                    var Validaresutlado = await _context.WorkOrderExamResult

                   .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                   .FirstOrDefaultAsync();
                    if (Validaresutlado != null)
                    {
                        if (Validaresutlado.release_date.HasValue)
                        {
                            is_released = true;
                            id_status_exam = 6;
                        }
                    }
                    else
                    {
                        // Set when an exam has no result row. It is then compared at the check
                        // below, which only assigns 6.
                        estatus_liberado = 5;


                        id_status_exam = 6;
                    }


                }

                if (estatus_liberado == 6) // Liberacion parcial
                {
                    id_status_exam = 6;
                }

            }
            else
            {
                // Without partial results, one exam with no result row or no release date makes
                // is_released false; the exam released here keeps status 6 either way.
                foreach (var item in work_order.WorkOrderExams.ToList())
                {
                    // Takes the first result row for the exam; when an exam has more than one row,
                    // only that one is checked.
                    WorkOrderExamResult work_order_exam_results = await _context.WorkOrderExamResult
                    .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                    .FirstOrDefaultAsync();

                    if (work_order_exam_results == null)
                    {
                        // Example: three exams where one has no result row gives false even if the
                        // other two are released.
                        is_released = false;
                    }
                    else
                    {
                        if (work_order_exam_results.release_date == null)
                        {
                            is_released = false;
                        }
                        else
                        {
                            id_status_exam = 6;
                        }
                    }
                }
            }

            // Capture "N/A" and zero method and analyte ids are written into the history entry,
            // because a release is not tied to one analyte.
            await UpdateLogs(id_status_exam, releaseExam.id_work_order_exam, work_order.id_work_order, id_user, releaseExam.id_exam,"N/A",0,0,0);
            // Passes status 6 for the whole order and the releasing user.
            await updatelogsworkorder(6, work_order.id_work_order, id_user);

            // The caller gets only this flag; the history and status changes above are already
            // saved either way.
            return is_released;
        }

        /// <summary>
        /// Appends one history entry for a work-order exam and sets the exam's status to the status
        /// it records. The requested status can be changed first, based on the last entry already
        /// in the history.
        /// </summary>
        public async Task UpdateLogs(int id_status_exam, int id_work_order_exam, int id_work_order, int id_user,int id_exam, string capture, int? id_exam_method,int id_type_analyte,int id_analyte)
        {
            // Holds the status actually recorded; it starts as the requested one and is only
            // changed in the branch that finds an existing history.
            int id_status_examF = id_status_exam;

            WorkOrderExamLogs work_order_exam_log1 = null;
            List<ExamLog> examlogs = new List<ExamLog>();
            // One log row per work-order exam is expected; FirstOrDefault takes the first if there
            // are several.
            WorkOrderExamLogs work_order_exam_log = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
            WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();


            // Three cases follow: an existing row with a history, an existing row whose logs are
            // null, and no row at all. Only the first case changes the requested status.
            if (work_order_exam_log != null)
            {
                // A log row with null logs is filled in place.
                if (work_order_exam_log.logs == null)
                {
                    // created_at is stored as text, day first, on a 12-hour clock with an AM/PM
                    // designator, in local time.
                    ExamLog s = new ExamLog
                    {
                        created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                        id_estatus = id_status_examF,
                        id_user = id_user,
                        id_exam = id_exam,
                        capture=capture,
                        id_exam_method = id_exam_method,
                        id_type_analyte = id_type_analyte,
                        id_analyte = id_analyte
                    };

                    examlogs.Add(s);

                    string examlogsR = JsonConvert.SerializeObject(examlogs);

                    work_order_exam_log1 = new WorkOrderExamLogs
                    {
                        id_work_order = id_work_order,
                        id_work_order_exam = id_work_order_exam,
                        logs = examlogsR
                    };

                    // The existing tracked row is updated. The object built just above is not
                    // added to the context.
                    work_order_exam_log.logs = examlogsR;
                    _context.SaveChanges();

                    // The history row is saved before the exam status, in a separate save.
                    work_order_exam.id_estatus_exam = id_status_examF;
                    _context.SaveChanges();
                }
                else { 
                    // The whole history is read, extended in memory and written back as one JSON
                    // string.
                    examlogs = JsonConvert.DeserializeObject<List<ExamLog>>(work_order_exam_log.logs);

                    // Only the last entry drives the status check. An empty JSON array makes Last
                    // throw InvalidOperationException.
                    ExamLog last_log = examlogs.Last();

                    // A request for 4 right after a 17 first inserts a 3 entry, so that the check
                    // further down accepts the 4. Example: history ending 3, 17 and a request of 4
                    // ends with 3, 17, 3, 4.
                    if(last_log.id_estatus == 17 && id_status_exam == 4)
                    {
                        // The most recent earlier entry with status 3 supplies the user, exam,
                        // capture, method and analyte ids for the inserted entry.
                        ExamLog examValidate = examlogs.LastOrDefault(x => x.id_estatus == 3);

                        if(examValidate != null)
                        {
                            ExamLog wa1 = new ExamLog
                            {
                                created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                                id_estatus = 3,
                                id_user = examValidate.id_user,
                                id_exam = examValidate.id_exam,
                                capture = examValidate.capture,
                                id_exam_method = examValidate.id_exam_method,
                                id_type_analyte = examValidate.id_type_analyte,
                                id_analyte = examValidate.id_analyte
                            };

                            examlogs.Add(wa1);

                            string examlogsR = JsonConvert.SerializeObject(examlogs);

                            work_order_exam_log.id_work_order = id_work_order;
                            work_order_exam_log.id_work_order_exam = id_work_order_exam;
                            work_order_exam_log.logs = examlogsR;

                            await _context.SaveChangesAsync();

                            // The history is re-read from the saved string so that last_log
                            // becomes the inserted 3 entry.
                            examlogs = JsonConvert.DeserializeObject<List<ExamLog>>(work_order_exam_log.logs);


                             last_log = examlogs.Last();

                        }
                        else
                        {
                            // With no earlier 3 entry, the inserted entry takes its fields from
                            // this call's arguments instead.
                            ExamLog wa1 = new ExamLog
                            {
                                created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                                id_estatus = 3,
                                id_user = id_user,
                                id_exam = id_exam,
                                capture = capture,
                                id_exam_method = id_exam_method,
                                id_type_analyte = id_type_analyte,
                                id_analyte = id_analyte
                            };

                            examlogs.Add(wa1);

                            string examlogsR = JsonConvert.SerializeObject(examlogs);

                            work_order_exam_log.id_work_order = id_work_order;
                            work_order_exam_log.id_work_order_exam = id_work_order_exam;
                            work_order_exam_log.logs = examlogsR;

                            await _context.SaveChangesAsync();

                            examlogs = JsonConvert.DeserializeObject<List<ExamLog>>(work_order_exam_log.logs);

                            last_log = examlogs.Last();
                        }
                    }
                    
                    // Reset here, so only the chain below decides the recorded status.
                    id_status_examF = id_status_exam;
                    //examendado
                    if (id_status_exam == 3)
                    {
                        // A request for 3 is kept after 1, 2, 3, 14, 17 or 11. After any other
                        // status it is recorded as 4; for example, a last entry of 5 gives 4.
                        if (last_log.id_estatus == 1  || last_log.id_estatus == 2 || last_log.id_estatus == 3 || last_log.id_estatus == 14 || last_log.id_estatus == 17||
                            last_log.id_estatus == 11)
                        {
                            id_status_examF = id_status_exam;
                        }
                        else
                        {
                            id_status_examF = 4;
                        }

                    }
                    //Validado
                    else if (id_status_exam == 4)
                    {

                        // A request for 4 is kept only after a 3. Otherwise the last status is
                        // repeated; for example, after 5 another 5 is appended and the exam stays
                        // 5.
                        if (last_log.id_estatus == 3)
                        {
                            id_status_examF = id_status_exam;
                        }
                        else
                        {
                            id_status_examF = last_log.id_estatus;
                        }
                    }
                    //Capturado
                    else if (id_status_exam == 5)
                    {

                        // A request for 5 needs a last entry of 4; otherwise the last status is
                        // recorded again.
                        if (last_log.id_estatus == 4)
                        {
                            id_status_examF = id_status_exam;
                        }
                        else
                        {
                            id_status_examF = last_log.id_estatus;
                        }
                    }
                    //Liberado
                    else if (id_status_exam == 6)
                    {

                        // A request for 6, as sent by ReleaseExam, is kept only after 4. Otherwise
                        // the exam keeps its last status and the history gains a duplicate of it.
                        if (last_log.id_estatus == 4)
                        {
                            id_status_examF = id_status_exam;
                        }
                        else
                        {
                            id_status_examF = last_log.id_estatus;
                        }
                    }
                    //Cancelado
                    else if (id_status_exam == 13)
                        id_status_examF = 15;

                    else if (id_status_exam == 7)
                        id_status_examF = 9;
                    else if (id_status_exam == 8)
                        id_status_examF = 9;

                    // A request for 17 logs 17, and sets the exam's status to 3 rather than 17.
                    if (id_status_exam == 17)
                    {
                        ExamLog wa = new ExamLog
                        {
                            created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                            id_estatus = id_status_examF,
                            id_user = id_user,
                            id_exam = id_exam,
                            capture=capture,
                            id_exam_method = id_exam_method,
                            id_type_analyte = id_type_analyte,
                            id_analyte = id_analyte
                        };

                        examlogs.Add(wa);

                        string examlogsR = JsonConvert.SerializeObject(examlogs);

                        work_order_exam_log.id_work_order = id_work_order;
                        work_order_exam_log.id_work_order_exam = id_work_order_exam;
                        work_order_exam_log.logs = examlogsR;

                        await _context.SaveChangesAsync();

                        work_order_exam.id_estatus_exam = 3;
                        _context.SaveChanges();
                    }
                    else
                    {
                        // The appended entry and the exam's id_estatus_exam get the same resolved
                        // status, keeping the last history entry and the exam row in step.
                        ExamLog wa1 = new ExamLog
                        {
                            created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                            id_estatus = id_status_examF,
                            id_user = id_user,
                            id_exam = id_exam,
                            capture = capture,
                            id_exam_method = id_exam_method,
                            id_type_analyte = id_type_analyte,
                            id_analyte = id_analyte
                        };

                        examlogs.Add(wa1);

                        string examlogsR = JsonConvert.SerializeObject(examlogs);

                        work_order_exam_log.id_work_order = id_work_order;
                        work_order_exam_log.id_work_order_exam = id_work_order_exam;
                        work_order_exam_log.logs = examlogsR;

                        await _context.SaveChangesAsync();


                        work_order_exam.id_estatus_exam = id_status_examF;
                        _context.SaveChanges();
                    }

                }
            }
            else
            {
                // With no log row at all, a new row is created holding a one-entry history, and
                // the requested status is recorded unchanged.
                ExamLog wa1 = new ExamLog
                {
                    created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                    id_estatus = id_status_examF,
                    id_user = id_user,
                    id_exam = id_exam,
                    capture = capture,
                    id_exam_method = id_exam_method,
                    id_type_analyte = id_type_analyte,
                    id_analyte = id_analyte
                };

                examlogs.Add(wa1);

                string examlogsR = JsonConvert.SerializeObject(examlogs);

                work_order_exam_log1 = new WorkOrderExamLogs
                {
                    id_work_order = id_work_order,
                    id_work_order_exam = id_work_order_exam,
                    logs = examlogsR
                };

                // The log row is added and saved before the exam status is set, in a separate
                // save.
                _context.WorkOrderExamLog.Add(work_order_exam_log1);
                _context.SaveChanges();

                work_order_exam.id_estatus_exam = id_status_examF;
                _context.SaveChanges();
            }


        }

        /// <summary>
        /// Marks one analyte of an exam as validated. It appends a status-4 history entry and
        /// recomputes the work order's status from every exam in the order.
        /// </summary>
        public async Task ValidateAnalyte(ReleaseExam releaseExam, int id_user)
        {
            int id_status_exam = 4;
            // Starts at 4 and drops to 2 if any exam in the order is not at 4.
            int id_status_order = 4;

            WorkOrderLogs work_order_log1 = null;

            WorkOrderExamLogs work_order_exam_log1 = null;

            // The result row ties the request to its analyte rows and supplies the exam and method
            // ids for the history entry.
            WorkOrderExamResult work_order_exam_result = await _context.WorkOrderExamResult
                .Where(x => x.id_exam == releaseExam.id_exam)
                .Where(x => x.id_work_order_exam == releaseExam.id_work_order_exam)
                .FirstOrDefaultAsync();

            WorkOrderExam work_order_exam = await _context.WorkOrderExam
                .Where(x => x.id_exam == releaseExam.id_exam)
                .Where(x => x.id_work_order_exam == releaseExam.id_work_order_exam)
                .FirstOrDefaultAsync();



            WorkOrderExamAnalyte work_order_exam_analyte = new WorkOrderExamAnalyte();
            // A non-empty sub_id must match the sampling number in its text form. With an empty
            // one, the newest row for the analyte is taken whatever its sampling number. A null
            // sub_id throws NullReferenceException on Length.
            if (releaseExam.sub_id.Length > 0)
            {
                // Ordering by id descending picks the most recently inserted matching row when
                // several exist.
                work_order_exam_analyte = await _context.WorkOrderExamAnalyte
               .Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
               .Where(x => x.id_analyte == releaseExam.id_analyte)
               .Where(x => x.number_sampling.ToString() == releaseExam.sub_id)
               .OrderByDescending(x => x.id_work_order_exam_analyte)
               .FirstOrDefaultAsync();
            }
            else
            {
                work_order_exam_analyte = await _context.WorkOrderExamAnalyte
              .Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
              .Where(x => x.id_analyte == releaseExam.id_analyte)
              .OrderByDescending(x => x.id_work_order_exam_analyte)
              .FirstOrDefaultAsync();
            }


            List<ExamLog> examlogs = new List<ExamLog>();
            WorkOrderExamLogs work_order_exam_log = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).FirstOrDefaultAsync();
            // The entry is always status 4 with capture "N/A" and analyte fields 0.
            ExamLog wa = new ExamLog
            {
                created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                id_estatus = id_status_exam,
                id_user = id_user,
                id_exam = work_order_exam_result.id_exam,
                capture="N/A",
                id_exam_method = work_order_exam_result.id_exam_method,
                id_type_analyte = 0,
                id_analyte = 0
            };

            // Unlike UpdateLogs, every branch appends status 4 directly, whatever the last history
            // entry holds.
            if (work_order_exam_log != null)
            {
                if (work_order_exam_log.logs == null)
                {
                    examlogs.Add(wa);

                    string examlogsR = JsonConvert.SerializeObject(examlogs);

                    work_order_exam_log1 = new WorkOrderExamLogs
                    {
                        id_work_order = work_order_exam.id_work_order,
                        id_work_order_exam = work_order_exam.id_work_order_exam,
                        logs = examlogsR
                    };

                    work_order_exam_log.logs = examlogsR;
                    _context.SaveChanges();

                    work_order_exam.id_estatus_exam = id_status_exam;
                    _context.SaveChanges();
                }
                else
                {
                    // The existing history is extended and written back as a whole, then the exam
                    // status is set to 4.
                    examlogs = JsonConvert.DeserializeObject<List<ExamLog>>(work_order_exam_log.logs);

                    examlogs.Add(wa);

                    string examlogsR = JsonConvert.SerializeObject(examlogs);

                    work_order_exam_log.id_work_order = work_order_exam.id_work_order;
                    work_order_exam_log.id_work_order_exam = work_order_exam_result.id_work_order_exam;
                    work_order_exam_log.logs = examlogsR;

                    await _context.SaveChangesAsync();

                    work_order_exam.id_estatus_exam = id_status_exam;
                    _context.SaveChanges();
                }
            }
            else
            {
                // With no log row, a new one is created for the exam with the single entry.
                examlogs.Add(wa);

                string examlogsR = JsonConvert.SerializeObject(examlogs);

                work_order_exam_log1 = new WorkOrderExamLogs
                {
                    id_work_order = work_order_exam.id_work_order,
                    id_work_order_exam = work_order_exam_result.id_work_order_exam,
                    logs = examlogsR
                };

                _context.WorkOrderExamLog.Add(work_order_exam_log1);
                _context.SaveChanges();

                work_order_exam.id_estatus_exam = id_status_exam;
                _context.SaveChanges();
            }
            

            // Re-read after the exam was saved at 4, so this exam counts as 4 here.
            IEnumerable<WorkOrderExam> work_order_exams = await _context.WorkOrderExam
                .Where(x => x.id_work_order == work_order_exam.id_work_order).ToListAsync();

            foreach (var item in work_order_exams)
            {
                int? estatus_exam = item.id_estatus_exam;

                // Any status other than 4, including 6, makes the order status 2. Example: exams
                // at 4, 4 and 6 give 2; exams all at 4 give 4.
                if (estatus_exam != 4)
                {
                    id_status_order = 2;
                }
            }

            int id_wo = work_order_exam.id_work_order;

            WorkOrder work_order = await _context.WorkOrder
                .Where(x => x.id_work_order == work_order_exam.id_work_order)
                .FirstOrDefaultAsync();

            // The order is only moved when it is at 1 or 2, and only then is a WorkOrderLogs row
            // added. Example: an order at 5 stays at 5, with no new log row.
            if (work_order.id_estatus_order == 1 || work_order.id_estatus_order == 2)
            {
                work_order.id_estatus_order = id_status_order;
                await _context.SaveChangesAsync();

                work_order_log1 = new WorkOrderLogs
                {
                    id_work_order = work_order.id_work_order,
                    id_estatus = id_status_order,
                    id_user = id_user,
                };

                _context.Work_Order_Logs.Add(work_order_log1);
                _context.SaveChanges();
            }

            // The analyte's validation date and user are stamped last and saved in the final
            // SaveChangesAsync.
            work_order_exam_analyte.date_validation = DateTime.Now;
            work_order_exam_analyte.id_user_validation = id_user;

            await _context.SaveChangesAsync();        
        }
    }
}
