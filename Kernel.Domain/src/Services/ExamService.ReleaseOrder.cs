/*
 * Releases the results of a work order's exams for the chosen sections and reports whether the
 * order as a whole counts as released. It finds the order by id and nim, narrows its exams to the
 * requested sections, and stamps each pending result with the release time and user once a
 * validation record exists for it, saving after each one. A second pass over every exam of the
 * order then sets the release flag and writes exam and order log entries. Orders flagged
 * results_partial need any released result; other orders need all results released. The returned
 * object carries the flag and the ids of the exams released in this call.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Administration;
using Kernel.Entities.Configuration;
using System.Linq;
using iTextSharp.text.pdf;
using Microsoft.Extensions.Configuration;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        public async Task<DataReleaseWorkOrder> ReleaseWorkOrder(ReleaseWorkOrder releaseWorkOrder, int id_user)
        {
            int id_log = 6;
            // Both id and nim must match, and only the first matching order is used.
            var work_order = await this._context.WorkOrder.Where(x => x.id_work_order == releaseWorkOrder.id_work_order && x.nim == releaseWorkOrder.nim).FirstOrDefaultAsync();
            List<WorkOrderExam> work_order_exams = new List<WorkOrderExam>();
            // Exam is included so that its id_section can be compared with the requested sections
            // below.
            var all_work_order_exams = await this._context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_work_order == work_order.id_work_order).ToListAsync();
            DataReleaseWorkOrder dataReleaseWorkOrder = new DataReleaseWorkOrder();
            // Overwritten by the computed flag before the method returns.
            dataReleaseWorkOrder.release = true;
            dataReleaseWorkOrder.list_id_work_order_exams = new List<int>();
            foreach (var item in all_work_order_exams)
            {
                // An empty sections list selects no exams, so the first pass then releases
                // nothing.
                if (releaseWorkOrder.sections.Contains(item.exam.id_section))
                {
                    work_order_exams.Add(item);
                }
            }
            bool release = true;
            bool results_partial = work_order.results_partial;
            foreach (var wora in work_order_exams)
            {
                var work_order_exam_result = await this._context.WorkOrderExamResult.Include(x => x.WorkOrderExam).ThenInclude(x => x.exam).ThenInclude(x => x.Section).Where(x => x.id_exam == wora.id_exam && x.id_work_order_exam == wora.id_work_order_exam).FirstOrDefaultAsync();
                // Only results with neither release_date nor id_user set are candidates, so a
                // result released earlier is never restamped or listed again.
                if (work_order_exam_result != null && work_order_exam_result.release_date == null && work_order_exam_result.id_user == null)
                {
                    // Imaging sections are checked against an imagenology record, and other
                    // sections against analytes. One validated row of the matching kind is enough
                    // to release the result.
                    if (work_order_exam_result.WorkOrderExam.exam.Section.is_imagenology)
                    {
                        var work_order_exam_imagenology = await this._context.WorkOrderExamImagenology.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result && x.date_validation != null && x.id_user_validation != null).FirstOrDefaultAsync();
                        if (work_order_exam_imagenology != null)
                        {
                            dataReleaseWorkOrder.list_id_work_order_exams.Add(wora.id_work_order_exam);
                            work_order_exam_result.release_date = DateTime.Now;
                            work_order_exam_result.id_user = id_user;
                            // Saving once per exam means results already stamped stay saved even
                            // if a later iteration throws.
                            await this._context.SaveChangesAsync();
                        }

                    }
                    else
                    {
                        var validated_analyte = await this._context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result && x.date_validation != null && x.id_user_validation != null).FirstOrDefaultAsync();
                        if (validated_analyte != null)
                        {
                            dataReleaseWorkOrder.list_id_work_order_exams.Add(wora.id_work_order_exam);
                            work_order_exam_result.release_date = DateTime.Now;
                            work_order_exam_result.id_user = id_user;
                            await this._context.SaveChangesAsync();
                        }
                    }
                }
            }
            // This pass covers every exam of the order, not only the selected sections, and also
            // counts results released by earlier calls.
            if (results_partial)
            {
                release = false;
                foreach (var item in work_order.WorkOrderExams.ToList())
                {
                    var work_order_exam_result = await this._context.WorkOrderExamResult.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();
                    if (work_order_exam_result != null && work_order_exam_result.release_date != null)
                    {
                        // For example, three exams with one released result give release true.
                        release = true;
                    }
                    // Partial orders log every exam with status 4 or 5, whether or not it is
                    // released.
                    if (item.id_estatus_exam == 4 || item.id_estatus_exam == 5)
                    {
                        await UpdateLogs(id_log, item.id_work_order_exam, work_order.id_work_order, id_user, item.id_exam, "N/A", item.id_exam_method, 0, 0);
                    }
                }
                await updatelogsworkorder(6, work_order.id_work_order, id_user);
            }
            else
            {
                foreach (var item in work_order.WorkOrderExams.ToList())
                {
                    var work_order_exam_result = await this._context.WorkOrderExamResult.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();
                    if (work_order_exam_result == null || work_order_exam_result.release_date == null)
                    {
                        // For example, three exams with two released results give release false,
                        // because one missing or unreleased result is enough.
                        release = false;
                    }
                    else
                    {
                        // Here the log entry is written only for released exams;
                        // id_exam_method is passed as is, as in the partial branch.
                        if (item.id_estatus_exam == 4 || item.id_estatus_exam == 5)
                        {
                            await UpdateLogs(id_log, item.id_work_order_exam, work_order.id_work_order, id_user, item.id_exam, "N/A", item.id_exam_method, 0, 0);
                        }
                    }
                }
                // The order-level log entry is written in both branches, whatever the final flag.
                await updatelogsworkorder(6, work_order.id_work_order, id_user);
            }
            dataReleaseWorkOrder.release = release;
            return dataReleaseWorkOrder;
        }
    }
}
