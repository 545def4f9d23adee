/*
 * Records progress through the ordered processes of each exam in a work order, identified by
 * model.nim and limited to one section, inside a single database transaction. Each eligible exam
 * is handled in one of four ways: the requested process is started, the running process is ended,
 * a sample reception is recorded (id_process 0), or, for exams matched by list_not_exams, only the
 * minimum time is checked. Steps are ordered by ExamProcesses.position, and the chosen
 * rack-available row is updated along the way. The loop shares response, status, list_trackings
 * and the is_init_process and is_end_process flags; the first 409 stops the loop and leads to a
 * rollback. After the loop, validate_exams_pending and force_execute decide whether the new
 * trackings are inserted and committed or the whole run is rolled back.
 */
using CsvHelper;
using Kernel.Domain.DTO.Configuration.Trackings;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;

namespace Kernel.Domain.Services
{
    public partial class TrackingService : ITrackingService
    {
        /// <summary>
        /// Returns the response with code, message and status on every path that does not throw.
        /// id_rack_available selects the RackAvailables row to update. Exceptions inside the work
        /// are rethrown as KernelConflictException, so the caller gets no response object on those
        /// paths.
        /// </summary>
        public async Task<ResponseViewModel> Execute(TrackingModel model, int? id_rack_available)
        {
            // Takes one of "END", "INIT", "TDM" or "PENDING"; it is copied to response.status only
            // after the transaction block finishes.
            string status;
            // Starts as a 200 success; any branch that sets 409 also breaks the loop, which makes
            // the final check roll back.
            ResponseViewModel response = new ResponseViewModel();
            response.code = 200;
            response.message = "Finalizado con exito!";
            bool is_good = true;

            // One timestamp is taken for the whole call. It becomes the end_time of every tracking
            // ended here and the reference for all minimum-time checks, so exams handled later in
            // the loop are measured against the same instant.
            var beginDate = DateTime.Now;
            // Read before the transaction begins; only its existence is checked later.
            var workOrder = await _context.WorkOrder.Where(x => x.nim == model.nim).FirstOrDefaultAsync();

            status = "END";
            // All SaveChangesAsync calls made inside the loop run in this transaction, so a later
            // Rollback also undoes them.
            using var trans = _context.Database.BeginTransaction();
            try
            {
                if (is_good)
                {
                    bool is_end_process = false;
                    bool is_init_process = false;

                    // New Tracking rows are collected here and only added to the context in the
                    // commit paths after the loop; a rollback discards them without inserting
                    // anything.
                    List<Kernel.Entities.Configuration.Tracking> list_trackings = new List<Kernel.Entities.Configuration.Tracking>();

                    // A missing work order stops the run here.
                    if (workOrder == null)
                        throw new KernelConflictException();

                    // The section's id and abbreviation are both used to filter the exams on the
                    // next line.
                    var section = await _context.Sections.Where(x => x.id_section == model.id_section).FirstOrDefaultAsync();

                    // Selects the work order's exams in this section that are not cancelled, whose
                    // refused_check_specimen is not true and whose is_send3 is not true (null
                    // passes both). A sampling run sets is_send3 to true, so that exam is skipped
                    // by later calls.
                    var exams = await _context.WorkOrderExam.Include(x => x.exam).ThenInclude(x => x.Section).Include(x => x.workOrder).Include(x => x.exam).ThenInclude(x => x.Specimen).Where(x => x.workOrder.nim == model.nim).Where(x => x.exam.id_section == section.id_section).Where(x => x.exam.Section.abbreviation == section.abbreviation).Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado).Where(x => x.refused_check_specimen != true).Where(x => x.is_send3 != true).ToListAsync();

                    // A break anywhere in this loop stops all remaining exams, not just the
                    // current one.
                    foreach (var item in exams)
                    {

                        // Loads the exam row only to read its abbreviation for the exclusion test.
                        var exam_aux = await _context.Exams.Where(x => x.id_exam == item.id_exam).FirstOrDefaultAsync();

                        // Each value in list_not_exams is turned into a string and tested as a
                        // substring of the abbreviation. For example, with list [12], "AB12"
                        // yields 12 and goes to the else branch, while "AB3" yields 0. With list
                        // [1], "X12" also matches.
                        int not_exist = model.list_not_exams.Where(x => exam_aux.abbreviation.Contains(x.ToString())).FirstOrDefault();

                        // Only exams with no matching excluded value take this branch; excluded
                        // exams reach the else branch.
                        if (not_exist == 0)
                        {
                            // Only non-sampling trackings of this exam are read. If any exist, the
                            // exam has already entered its process chain; if none exist, the
                            // request is either the first process or a sample reception.
                            List<Kernel.Entities.Configuration.Tracking> trackings = await _context.Trackings.Where(x => x.id_work_order == item.id_work_order).Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == false).ToListAsync();

                            if (trackings.Count > 0)
                            {
                                // If there is no tracking for the requested process, this call
                                // starts that process; if there is one, this call ends it or
                                // re-checks it.
                                var tracking = trackings.Where(x => x.id_process == model.id_process).FirstOrDefault();

                                if (tracking == null)
                                {
                                    // The exam's process steps in position order, used to find the
                                    // step just before the requested one.
                                    var process = await _context.ExamProcesses.Where(x => x.id_exam == item.id_exam).OrderBy(x => x.position).ToListAsync();

                                    var process_request = process.Where(x => x.id_process == model.id_process).FirstOrDefault();
                                    // The previous step is found by position minus one. For steps
                                    // at positions 1, 2 and 3, a request for position 2 looks for
                                    // position 1.
                                    var process_previous = process.Where(x => x.position == (process_request.position - 1)).FirstOrDefault();

                                    // The previous step must have its own tracking among this
                                    // exam's non-sampling trackings before the new one can start.
                                    var tracking_previous = trackings.Where(x => x.id_process == process_previous.id_process).FirstOrDefault();

                                    if (tracking_previous == null)
                                    {
                                        response.code = 409;
                                        response.message = "El proceso aún no ha sido liberado";
                                        break;
                                    }

                                    // A previous tracking that exists but is still open also
                                    // blocks the start with the same 409.
                                    if (tracking_previous.end_time == null)
                                    {
                                        response.code = 409;
                                        response.message = "El proceso aún no ha sido liberado";
                                        break;
                                    }
                                    else
                                    {
                                        // The new tracking has no end_time; a later call for the
                                        // same process ends it.
                                        Kernel.Entities.Configuration.Tracking new_tracking = new Kernel.Entities.Configuration.Tracking
                                        {
                                            nim = model.nim,
                                            id_work_order = item.id_work_order,
                                            id_work_order_exam = item.id_work_order_exam,
                                            id_process = model.id_process,
                                            id_user = model.id_user,
                                            init_time = DateTime.Now,
                                            id_section = model.id_section
                                        };

                                        // Whether the rack is updated depends on model.id_rack,
                                        // while the row itself is looked up by the
                                        // id_rack_available argument.
                                        if (model.id_rack != null)
                                        {
                                            // The highest-position step of the exam becomes the
                                            // rack's ultimate position.
                                            var process_last = await _context.ExamProcesses.Where(x => x.id_exam == item.id_exam).OrderByDescending(x => x.position).FirstOrDefaultAsync();

                                            var process_rack = await _context.RackAvailables.Where(x => x.id_rack_available == id_rack_available).FirstOrDefaultAsync();
                                            // The rack's current position is set to the step that
                                            // just finished, and the next step is cleared.
                                            process_rack.actual_position_process = process_previous.position;
                                            process_rack.actual_id_process = process_previous.id_process;
                                            process_rack.ultimate_position_process = process_last.position;
                                            process_rack.next_position_process = null;
                                            process_rack.next_id_process = null;

                                            new_tracking.id_rack_available = id_rack_available;
                                        }

                                        list_trackings.Add(new_tracking);

                                        // Marks that this run started a process; this flag is used
                                        // in the validate_exams_pending decision after the loop.
                                        status = "INIT";

                                        response.message = "Proceso iniciado con éxito";
                                        is_init_process = true;
                                    }
                                }

                                else
                                {
                                    // An open tracking for the requested process means this call
                                    // ends it, and only the user who started it may do so.
                                    if (tracking.end_time == null)
                                    {
                                        if (tracking.id_user != model.id_user)
                                        {
                                            response.code = 409;
                                            response.message = "Esta muestra esta siendo procesada por otro colaborador";
                                            break;
                                        }

                                        // Despite its name, process_previous holds the exam's
                                        // highest-position step, so it marks the last process in
                                        // the chain.
                                        var process_previous = await _context.ExamProcesses.Where(x => x.id_exam == item.id_exam).OrderByDescending(x => x.position).FirstOrDefaultAsync();

                                        var process_find = await _context.ExamProcesses
                                        .Include(x => x.Process)
                                        .Where(x => x.id_exam == item.id_exam)
                                        .OrderBy(x => x.position)
                                        .ToListAsync();

                                        var process_requests = process_find.Where(x => x.id_process == model.id_process).FirstOrDefault();

                                        int id_process_operative = 0;

                                        // The loop keeps overwriting the id, so it ends with the
                                        // last operative step by position, or 0 if there is none.
                                        // For example, with operative steps at positions 1 and 3,
                                        // it holds the step at position 3.
                                        foreach (var process_operative in process_find)
                                        {
                                            if (process_operative.Process.is_operative)
                                            {
                                                id_process_operative = process_operative.id_process;
                                            }
                                        }

                                        // The rack is updated here whenever id_rack_available is
                                        // given; model.id_rack is not consulted in this branch.
                                        if (id_rack_available != null)
                                        {
                                            var process_rack = await _context.RackAvailables.Where(x => x.id_rack_available == id_rack_available).FirstOrDefaultAsync();

                                            process_rack.actual_position_process = process_requests.position;
                                            process_rack.actual_id_process = process_requests.id_process;
                                            process_rack.ultimate_position_process = process_previous.position;

                                            // Ending the last operative step closes the rack.
                                            // Otherwise the rack either moves to position + 1 or
                                            // closes if the requested step is the final one.
                                            if (id_process_operative == process_requests.id_process)
                                            {
                                                process_rack.end_time = DateTime.Now;
                                            }
                                            else
                                            {
                                                if (process_previous.position > process_requests.position)
                                                {
                                                    // For example, ending the step at position 2 of 3
                                                    // sets the rack's next step to position 3.
                                                    var next_process = process_find.Where(x => x.position == (process_requests.position + 1)).FirstOrDefault();
                                                    process_rack.next_position_process = next_process.position;
                                                    process_rack.next_id_process = next_process.id_process;
                                                }
                                                else if (process_previous.position == process_requests.position)
                                                {
                                                    process_rack.end_time = DateTime.Now;
                                                }
                                            }

                                        }



                                        // end_time is set before the minimum-time check. If the
                                        // check fails, the break leads to a rollback, and nothing
                                        // has been saved yet for this change.
                                        tracking.end_time = beginDate;

                                        // Elapsed time from start to this call. For example, start
                                        // 10:00:00 and call 10:00:40 give 0.67 minutes, which is
                                        // rejected; 10:05:30 gives 5.5, which is stored as 5
                                        // because the cast truncates.
                                        var minutes = beginDate - tracking.init_time;
                                        var total_minutes = minutes.TotalMinutes;
                                        if (total_minutes < 1)
                                        {
                                            response.code = 409;
                                            response.message = "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde.";
                                            break;
                                        }
                                        tracking.minutes = (int)total_minutes;

                                        // Saves the ended tracking (and any rack change) inside
                                        // the transaction, then marks that this run ended a
                                        // process.
                                        await _context.SaveChangesAsync();
                                        is_end_process = true;


                                        // Ending the exam's final step marks its specimen as
                                        // checked.
                                        if (process_previous.position == process_requests.position)
                                        {
                                            // Filters by the current exam row, so the current item
                                            // gets check_specimen.
                                            var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();
                                            work_order_exam.check_specimen = true;

                                            await _context.SaveChangesAsync();

                                            // Re-reads rows with this id whose check_specimen is
                                            // still not true. An empty result sets the flag on
                                            // item as well and saves again.
                                            var work_order_not_exist = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.check_specimen != true).ToListAsync();

                                            if (work_order_not_exist.Count == 0)
                                            {
                                                item.check_specimen = true;
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The tracking is already closed, so the only outcome is a
                                        // 409 if it was started less than a minute ago; otherwise
                                        // this exam changes nothing and the loop continues.
                                        var minutes = beginDate - tracking.init_time;

                                        if (minutes.TotalMinutes < 1)
                                        {
                                            response.code = 409;
                                            response.message = "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde.";
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In this branch the exam has no non-sampling trackings.
                                // process_previous here is the step row for the requested process
                                // on this exam, not an earlier step.
                                var process_previous = await _context.ExamProcesses.Where(x => x.id_process == model.id_process).Where(x => x.id_exam == item.id_exam).FirstOrDefaultAsync();

                                // Any tracking of this exam, including sampling ones, used to
                                // detect a reception that already happened.
                                var tracking_previous = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();

                                // Refused trackings of this exam decide which reception rule
                                // applies below.
                                var tracks = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_refused == true).ToListAsync();

                                // Non-refused trackings of this exam. With refused ones present, a
                                // new reception is allowed only while this list is empty.
                                var trackings_all = await _context.Trackings
                                    .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                                    .Where(x => x.is_refused == false)
                                    .ToListAsync();

                                if (model.id_process == 0)
                                {
                                    // With no refused trackings, a sample can be received only if
                                    // the exam has no tracking at all; a second reception gets a
                                    // 409.
                                    if (tracks.Count == 0)
                                    {
                                        if (tracking_previous == null)
                                        {
                                            // A reception is stored as a closed, zero-minute
                                            // sampling tracking. Because is_sampling is true, the
                                            // query that loads trackings for processes ignores it.
                                            var new_tracking = new Kernel.Entities.Configuration.Tracking
                                            {
                                                nim = model.nim,
                                                id_work_order = item.id_work_order,
                                                id_work_order_exam = item.id_work_order_exam,
                                                id_process = 0,
                                                id_user = model.id_user,
                                                init_time = DateTime.Now,
                                                end_time = DateTime.Now,
                                                minutes = 0,
                                                is_sampling = true,
                                                id_section = model.id_section
                                            };
                                            list_trackings.Add(new_tracking);

                                            // "TDM" marks a reception; is_init_process and
                                            // is_end_process stay unchanged.
                                            status = "TDM";
                                            response.message = "Muestra recibida con éxito";

                                            // id_process = 0 ES QUE ES SAMPLIN Y DEBERA SALIR COMPLETA
                                            if (model.id_process == 0)
                                            {
                                                // The item flags are saved at once within the
                                                // transaction, while the tracking itself waits in
                                                // list_trackings for the insert after the loop.
                                                item.check_specimen = true;
                                                item.is_send3 = true;
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                        else
                                        {
                                            response.code = 409;
                                            response.message = "Ya fue procesada esta muestra";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // When refused trackings exist, a new reception is
                                        // accepted only if every tracking of the exam is refused.
                                        if (trackings_all.Count == 0)
                                        {
                                            var new_tracking = new Kernel.Entities.Configuration.Tracking
                                            {
                                                nim = model.nim,
                                                id_work_order = item.id_work_order,
                                                id_work_order_exam = item.id_work_order_exam,
                                                id_process = 0,
                                                id_user = model.id_user,
                                                init_time = DateTime.Now,
                                                end_time = DateTime.Now,
                                                minutes = 0,
                                                is_sampling = true,
                                                id_section = model.id_section
                                            };
                                            list_trackings.Add(new_tracking);

                                            status = "TDM";
                                            // The message differs from the normal reception so the
                                            // caller can tell that a previously refused sample was
                                            // received again.
                                            response.message = "La muestra rechazada fue recibida con éxito";

                                            // id_process = 0 ES QUE ES SAMPLIN Y DEBERA SALIR COMPLETA
                                            if (model.id_process == 0)
                                            {
                                                item.check_specimen = true;
                                                item.is_send3 = true;
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                        else
                                        {
                                            response.code = 409;
                                            response.message = "Ya fue procesada esta muestra";
                                            break;
                                        }
                                    }
                                }
                                else
                                {

                                    // With no trackings yet, only a step at position 1 or lower
                                    // can start. For example, requesting the step at position 2
                                    // returns 409.
                                    if (process_previous.position > 1)
                                    {
                                        response.code = 409;
                                        response.message = "Tiene procesos anteriores sin realizar, verifica su estatus.";
                                        break;
                                    }

                                    // Opens the exam's first process; like any start, it is left
                                    // without end_time.
                                    var new_tracking = new Kernel.Entities.Configuration.Tracking
                                    {
                                        nim = model.nim,
                                        id_work_order = item.id_work_order,
                                        id_work_order_exam = item.id_work_order_exam,
                                        id_process = model.id_process,
                                        id_user = model.id_user,
                                        init_time = DateTime.Now,
                                        id_section = model.id_section
                                    };

                                    if (model.id_rack != null)
                                    {
                                        var process_last = await _context.ExamProcesses.Where(x => x.id_exam == item.id_exam).OrderByDescending(x => x.position).FirstOrDefaultAsync();

                                        var process_rack = await _context.RackAvailables.Where(x => x.id_rack_available == id_rack_available).FirstOrDefaultAsync();

                                        // The rack's current step is set to the requested first
                                        // step and its last position to the exam's highest step,
                                        // with no next step set.
                                        process_rack.actual_position_process = process_previous.position;
                                        process_rack.actual_id_process = process_previous.id_process;
                                        process_rack.ultimate_position_process = process_last.position;
                                        process_rack.next_position_process = null;
                                        process_rack.next_id_process = null;
                                        // The new tracking records the rack it runs on.
                                        new_tracking.id_rack_available = id_rack_available;
                                    }

                                    list_trackings.Add(new_tracking);

                                    status = "INIT";
                                    response.message = "Proceso iniciado con éxito";
                                    is_init_process = true;

                                    // Starting the first process also marks the exam row's
                                    // specimen as checked, saved within the transaction.
                                    var exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();
                                    exam.check_specimen = true;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                        else
                        {
                            // Reached only for excluded exams. The ending rules do not
                            // apply here; only the minimum time and force_execute count.
                            List<Kernel.Entities.Configuration.Tracking> trackings = await _context.Trackings.Where(x => x.id_work_order == item.id_work_order).Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == false).ToListAsync();

                            // The excluded exam is expected to already have a tracking for the
                            // requested process; its start time is used for the minimum-time check
                            // below.
                            var track = trackings.Where(x => x.id_process == model.id_process).FirstOrDefault();

                            var minutes = beginDate - track.init_time;

                            if (minutes.TotalMinutes < 1)
                            {
                                response.code = 409;
                                response.message = "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde.";
                                break;
                            }

                            // Without force_execute, an excluded exam that passes the time check
                            // changes nothing and the loop moves on.
                            if (model.force_execute == true)
                            {
                                // Saves inside the transaction; the commit happens after the loop.
                                await _context.SaveChangesAsync();
                                response.code = 200;
                                status = "END";
                                response.message = "Se finalizo el proceso con éxito";
                            }
                        }
                    }

                    // Only a run that reached here without a 409 can commit; any 409 leads to the
                    // rollback in the else branch.
                    if (response.code == 200)
                    {
                        if (model.validate_exams_pending == true)
                        {
                            // A run that both ended one process and started another is held as
                            // pending unless force_execute is set.
                            if (is_end_process && is_init_process)
                            {
                                // With force, the started trackings are inserted and committed.
                                if (model.force_execute == true)
                                {
                                    _context.Trackings.AddRange(list_trackings);
                                    await _context.SaveChangesAsync();
                                    trans.Commit();
                                    response.code = 200;
                                    status = "END";
                                    response.message = "Se finalizo el proceso con éxito";
                                }
                                else
                                {
                                    // 405 with status PENDING reports that the sample still has
                                    // exams in progress; the rollback undoes every save made in
                                    // the loop.
                                    response.code = 405;
                                    status = "PENDING";
                                    response.message = "Examenes en proceso y pendientes con esta muestra";

                                    trans.Rollback();
                                }
                            }

                            else if (!is_end_process)
                            {
                                _context.Trackings.AddRange(list_trackings);
                                await _context.SaveChangesAsync();
                                trans.Commit();
                            }

                            else if (is_init_process == false && is_end_process)
                            {
                                // Only processes were ended, so the changes saved in the loop are
                                // committed and list_trackings is not added.
                                trans.Commit();
                            }
                        }

                        else
                        {
                            // Without validate_exams_pending, the collected trackings are always
                            // inserted and committed.
                            _context.Trackings.AddRange(list_trackings);
                            await _context.SaveChangesAsync();
                            trans.Commit();
                        }
                    }

                    else
                    {
                        trans.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception thrown in the try, including the one for a missing work order,
                // rolls back and is rethrown carrying the current response message, which may
                // still be the default success text.
                trans.Rollback();
                throw new KernelConflictException(response.message);
            }

            // Reached only when no exception was thrown; the status reflects the last branch that
            // set it.
            response.status = status;

            return response;
        }
    }
}
