/*
 * Starts work on lab exams by creating tracking rows that tie a work-order exam, a process and a
 * user to a rack position, and lists a user's open trackings grouped by rack position. Insert runs
 * inside a database transaction on the shared context: it collects the user's open trackings for
 * the section, picks a rack position, then adds one tracking per pending exam of the order and
 * commits only if at least one was added. The two exam-matching helpers are used by Insert to
 * compare an order's exams against those open trackings. The grouped listing is read-only and
 * builds its result from the same kind of open-tracking query.
 */
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Kernel.Entities;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.Trackings;
using Kernel.Domain.DTO.Configuration.Exams;
using Microsoft.VisualBasic;

namespace Kernel.Domain.Services
{
    public partial class TrackingService : ITrackingService
    {
        /// <summary>
        /// One context per service instance, shared by every method here, so the queries Insert
        /// runs after BeginTransactionAsync all take part in that transaction.
        /// </summary>
        private readonly KernelDbContext _context = new KernelDbContext();

        /// <summary>
        /// Returns the user's open trackings for one process whose exam belongs to the given
        /// section, grouped by rack position, each group carrying the rack that position sits on.
        /// </summary>
        public async Task<List<TrackingsGroupByRack>> GetTrackingFueraRangoTiempoGroupByRoom(int id_user, int id_process, int id_section)
        {

            List<TrackingModel> trackignsModels = new List<TrackingModel>();
            // Open means no end_time yet; trackings without a rack position are left out because
            // the grouping below needs one.
            var alltrackings = await _context.Trackings.Where(x => x.id_user == id_user).Where(x => x.id_process == id_process).Where(x => x.end_time == null).Where(x => x.id_rack_available != null).ToListAsync();

            var section = await _context.Sections.Where(x => x.id_section == id_section).FirstOrDefaultAsync();


            foreach (var item in alltrackings)
            {
                WorkOrder workOrder = new WorkOrder();

                // Trackings with no work order are dropped, as are those whose work order or
                // section-matching exam cannot be found.
                if (item.id_work_order != null)
                {
                    workOrder = await _context.WorkOrder.Where(x => x.id_work_order == item.id_work_order).FirstOrDefaultAsync();


                    // The section filter is applied in the query, so a null result here means the
                    // exam is in another section and the tracking is skipped.
                    var workOrderExam = await _context.WorkOrderExam.Include(x => x.exam).ThenInclude(x => x.Section).Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.exam.id_section == section.id_section).FirstOrDefaultAsync();

                    if (workOrder != null && workOrderExam != null)
                    {

                        // Only trackings whose exam belongs to this section are listed.
                        trackignsModels.Add(new TrackingModel
                        {
                            end_time = item.end_time,
                            id_process = item.id_process,
                            id_section = section.id_section,
                            id_tracking = item.id_tracking,
                            id_user = item.id_user,
                            init_time = item.init_time,
                            minutes = item.minutes,
                            nim = item.nim,
                            name = workOrderExam.exam.name,
                            code = workOrderExam.id_exam.ToString(),
                            id_rack = item.id_rack_available
                        });
                    }
                }
            }

            List<TrackingsGroupByRack> response = new List<TrackingsGroupByRack>();

            // Groups by rack position id, not by rack: two positions on the same rack give two
            // entries with the same rack id. For example, open trackings on positions 7, 7 and 9
            // give two groups, of two and one items.
            var items = trackignsModels.GroupBy(x => x.id_rack);

            foreach (var item in items)
            {
                // Every item in a group has the same id_rack, so the first one identifies the
                // position; the cast is safe because nulls were filtered out in the first query.
                var rackAvailable = await _context.RackAvailables.Where(x => x.id_rack_available == (int)item.First().id_rack).FirstOrDefaultAsync();
                // The position is then resolved to its rack so the group can carry rack details as
                // well as the id.
                var rack = await _context.Racks.Where(x => x.id_rack == rackAvailable.id_rack).FirstOrDefaultAsync();

                response.Add(new TrackingsGroupByRack
                {
                    id_rack = rack.id_rack,
                    items = item.ToList(),
                    rackInfo = rack
                }) ;
            }

            return response;
        }

        /// <summary>
        /// Adds trackings for the exams of model's work order in model's section and process, and
        /// returns success with the start time of the last tracking added, or failure with a
        /// message; id_rack_available, when given, fixes the starting rack position if the user has
        /// nothing open.
        /// </summary>
        public async Task<ResponseViewModel> Insert(TrackingModel model, int? id_rack_available)
        {
            ResponseViewModel response = new ResponseViewModel();

            // Every SaveChangesAsync below runs in this transaction; it is committed only when a
            // tracking was added, and rolled back on an exception.
            using (var transaction = await _context.Database.BeginTransactionAsync())
            {
                bool addOrder = false;
                // Starts as the current time and is overwritten by each added tracking's
                // init_time, so the caller receives the start of the last one.
                DateTime prevDateTime = DateTime.Now;

                string Error = "";

                try

                {
                    var workOrder = await _context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == model.id_work_order);

                    // The user's open trackings for this process that hold a rack position; they
                    // are narrowed to the section below.
                    List<Tracking> Trackings = await _context.Trackings.Where(x => x.id_user == model.id_user).Where(x => x.id_process == model.id_process).Where(x => x.id_rack_available != null).Where(x => x.end_time == null).ToListAsync();

                    var section = await _context.Sections.FirstOrDefaultAsync(x => x.id_section == model.id_section);

                    List<TrackingModel> trackingModelInCourse = new List<TrackingModel>();

                    // Builds the in-course list used twice later: to detect an order whose section
                    // exams are all open already, and to skip exams that are.
                    foreach (var tracking in Trackings)
                    {
                        var workOrderExam = await _context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_work_order_exam == tracking.id_work_order_exam).FirstOrDefaultAsync();

                        if (workOrderExam != null)
                        {
                            if (workOrderExam.exam.id_section == section.id_section)
                                trackingModelInCourse.Add(new TrackingModel
                                {
                                    end_time = tracking.end_time,
                                    id_process = tracking.id_process,
                                    id_section = section.id_section,
                                    id_work_order = tracking.id_work_order,
                                    id_work_order_exam = tracking.id_work_order_exam,
                                    id_tracking = tracking.id_tracking,
                                    id_user = tracking.id_user,
                                    init_time = tracking.init_time,
                                    minutes = tracking.minutes,
                                    nim = tracking.nim,
                                    name = workOrderExam.exam.name,
                                    code = workOrderExam.id_exam.ToString(),
                                    id_rack = tracking.id_rack_available
                                });
                        }
                    }



                    // Early exit: counts the order's section exams that have no open tracking. For
                    // example, an order with three exams in the section that all appear in the
                    // in-course list gives a count of 0, and the method returns a failure before
                    // picking a rack.
                    if (trackingModelInCourse.Count > 0)
                    {
                        if (model.id_section != null)
                        {
                            var workOrderExamNotDone = await _context.WorkOrderExam.Include(x => x.exam).ThenInclude(x => x.Section).Where(x => x.id_work_order == model.id_work_order).Where(x => x.exam.id_section == model.id_section).ToListAsync();

                            int countExamInWorkOrder = 0;

                            foreach (var examen in workOrderExamNotDone)
                            {
                                // NotDoneExam returns true when the exam matches an open tracking,
                                // so the counter grows only for exams still without one.
                                if (!NotDoneExam(examen, trackingModelInCourse))
                                {
                                    countExamInWorkOrder++;
                                }
                            }

                            if (countExamInWorkOrder == 0)
                            {
                                // Returning here leaves the transaction uncommitted; nothing has
                                // been saved yet, so no rows are lost.
                                return new ResponseViewModel
                                {
                                    success = false,
                                    message = "Ya se han realizado todos los examenes de la orden seleccionada"
                                };
                            }
                        }
                    }


                    // Starts as a new, non-null object; it is replaced only by the branches below,
                    // and the null check before each exam depends on what they leave here.
                    RackAvailable rackAvailable = new RackAvailable();

                    var mostrar = 0;

                    // With work already in course, mostrar is 0, so the first position is looked
                    // up only when the model has no section; otherwise the empty object above
                    // stays in place.
                    if (trackingModelInCourse.Count > 0)
                    {
                        if (mostrar == 1)
                        {
                            rackAvailable = await _context.RackAvailables.Where(x => x.id_rack_available == (int)trackingModelInCourse.FirstOrDefault().id_rack).FirstOrDefaultAsync();
                        }
                        else
                        {
                            if (model.id_section == null)
                            {
                                rackAvailable = await _context.RackAvailables.Where(x => x.id_rack_available == (int)trackingModelInCourse.FirstOrDefault().id_rack).FirstOrDefaultAsync();
                            }
                        }

                    }
                    else
                    {
                        // With nothing in course, an explicit position wins; otherwise the first
                        // available, unreserved position in the section's area is used.
                        if (id_rack_available != null)
                        {
                            rackAvailable = await _context.RackAvailables.Where(x => x.id_rack_available == id_rack_available).FirstOrDefaultAsync();
                        }
                        else
                        {
                            rackAvailable = await _context.RackAvailables.Where(x => x.area == section.area).Where(x => x.isAvailable == true).Where(x => x.reserved == false).FirstOrDefaultAsync();
                        }

                        // Falls back to the area 0 pool when the chosen area has no free position
                        // or the explicit id was not found.
                        if (rackAvailable == null)
                        {
                            rackAvailable = await _context.RackAvailables.Where(x => x.area == 0).Where(x => x.isAvailable == true).Where(x => x.reserved == false).FirstOrDefaultAsync();
                        }
                    }

                    // If the work order was not found, reading its id throws and the catch block
                    // rolls back and reports the exception message.
                    var examenesOrden = await _context.WorkOrderExam.Include(x => x.exam).ThenInclude(x => x.Section).Where(x => x.id_work_order == workOrder.id_work_order).Where(x => x.exam.id_section == model.id_section).ToListAsync();

                    foreach (var examen in examenesOrden)
                    {
                        bool Done = false;

                        // Exams that already have an open tracking for this order are skipped, so
                        // repeating the call does not duplicate them.
                        if (DoneExam(examen, trackingModelInCourse))
                        {
                            Done = true;
                        }

                        // A null rack position skips every remaining exam; this happens when no
                        // position was found above or after the position advances further down.
                        if (rackAvailable != null)
                            if (Done == false)
                            {
                                // Closed exams are not tracked again.
                                if (examen.close == false)
                                {
                                    // Only exams linked to the requested process, and only when
                                    // that process belongs to the requested section, get a
                                    // tracking.
                                    var processs = await _context.ExamProcess.Include(x => x.Process).ThenInclude(x => x.Section).Where(x => x.id_exam == examen.id_exam).Where(x => x.id_process == model.id_process).Where(x => x.Process.id_section == model.id_section).FirstOrDefaultAsync();

                                    if (processs != null)
                                    {
                                        // When the model names a rack position, tracking goes to
                                        // that position's rack rather than to the position picked
                                        // earlier.
                                        if (model.id_rack_available != 0 && model.id_rack_available != null)
                                        {
                                            // Finds the rack of the given position in a subquery,
                                            // then loads every available position on that rack.
                                            var racksAvailable = await _context.RackAvailables.Where(x => x.id_rack == _context.RackAvailables.Where(r => r.id_rack_available == model.id_rack_available).Select(r => r.id_rack).FirstOrDefault()).Where(x => x.isAvailable == true).ToListAsync();

                                            bool ya = false;

                                            foreach (var item in racksAvailable)
                                            {
                                                // The ya flag limits each exam to one tracking, on
                                                // the first available position of the rack; the
                                                // remaining positions are iterated but ignored.
                                                if (ya == false)
                                                {
                                                    Kernel.Entities.Configuration.Tracking tracking_1 = new Entities.Configuration.Tracking();
                                                    tracking_1.init_time = DateTime.Now;
                                                    tracking_1.id_process = processs.Process.id_process;
                                                    tracking_1.id_rack_available = item.id_rack_available;
                                                    tracking_1.id_user = model.id_user;
                                                    tracking_1.nim = model.nim;
                                                    tracking_1.minutes = model.minutes;
                                                    tracking_1.end_time = model.end_time;
                                                    tracking_1.id_work_order = model.id_work_order;
                                                    tracking_1.id_work_order_exam = examen.id_work_order_exam;

                                                    tracking_1.UserCreation = model.UserCreation;

                                                    // Convert.ToDateTime turns the nullable init_time
                                                    // into the value reported back as prevDateTime.
                                                    prevDateTime = Convert.ToDateTime(tracking_1.init_time);

                                                    _context.Trackings.Add(tracking_1);

                                                    // Saving per exam gives each new row its id now,
                                                    // while the transaction still allows everything to
                                                    // be rolled back together.
                                                    await _context.SaveChangesAsync();

                                                    addOrder = true;

                                                    ya = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The newest tracking for this process that has a rack
                                            // position, from any user; a new tracking is added
                                            // only when there is none.
                                            var alreadyInTracking = await _context.Trackings.Include(x => x.RackAvailable).Where(x => x.id_process == processs.Process.id_process).Where(x => x.id_rack_available == x.RackAvailable.id_rack_available).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();

                                            if (alreadyInTracking == null)
                                            {
                                                if (rackAvailable != null)
                                                {
                                                    Kernel.Entities.Configuration.Tracking tracking_1 = new Entities.Configuration.Tracking
                                                    {
                                                        init_time = DateTime.Now,
                                                        id_process = processs.Process.id_process,
                                                        id_rack_available = rackAvailable.id_rack_available,
                                                        id_user = model.id_user,
                                                        id_work_order = model.id_work_order,
                                                        id_work_order_exam = examen.id_work_order_exam,
                                                        nim = model.nim,
                                                        minutes = model.minutes,
                                                        end_time = model.end_time,
                                                        UserCreation = model.UserCreation,
                                                    };

                                                    // Finds the latest tracking of the same sample (nim)
                                                    // and process on the same rack and area, ordered by
                                                    // end_time descending, so the new one can be queued
                                                    // after it.
                                                    Tracking? workOrderTracking = await _context.Trackings.Include(x => x.RackAvailable).OrderByDescending(x => x.end_time).Where(x => x.id_process == tracking_1.id_process).Where(x => x.nim == tracking_1.nim).Where(x => x.id_rack_available != null).Where(x => x.RackAvailable.id_rack == rackAvailable.id_rack).Where(x => x.RackAvailable.area == rackAvailable.area).FirstOrDefaultAsync();

                                                    if (workOrderTracking != null)
                                                    {
                                                        // Schedules back to back with the previous one. For
                                                        // example, a previous end of 10:00:00 and an exam of
                                                        // 15 minutes give an init_time of 10:00:01 and an
                                                        // end_time of 10:15:01, replacing the model's
                                                        // end_time.
                                                        tracking_1.init_time = Convert.ToDateTime(workOrderTracking.end_time).AddSeconds(1);

                                                        var exam = await _context.Exams.Where(x => x.id_exam == examen.id_exam).FirstOrDefaultAsync();

                                                        tracking_1.end_time = Convert.ToDateTime(tracking_1.init_time).AddMinutes((int)exam.minutes);
                                                    }

                                                    prevDateTime = Convert.ToDateTime(tracking_1.init_time);

                                                    _context.Trackings.Add(tracking_1);

                                                    await _context.SaveChangesAsync();

                                                    // Moves to another position in the same area for the
                                                    // next exam; this lookup does not check
                                                    // availability, and a null result makes the
                                                    // remaining exams be skipped.
                                                    rackAvailable = await _context.RackAvailables.Where(x => x.id_rack_available != rackAvailable.id_rack_available).Where(x => x.area == rackAvailable.area).FirstOrDefaultAsync();

                                                    addOrder = true;
                                                }
                                                else
                                                {
                                                    // Kept as the reported message so that the failure
                                                    // response below shows this text instead of the
                                                    // generic one.
                                                    Error = "No hay posición de racks disponibles por favor verifique el ingreso";
                                                    break;

                                                }
                                            }
                                        }
                                    }
                                }

                            }
                    }

                    // addOrder is set only after a successful SaveChangesAsync, so a commit always
                    // has at least one new tracking behind it.
                    if (addOrder == true)
                    {
                        await transaction.CommitAsync();

                        response.success = true;

                        response.message = "Tracking insertado con éxito";
                        response.prevDateTime = prevDateTime;

                        return response;
                    }
                    else
                    {
                        // Without an added tracking, the stored error is reported if there is one,
                        // else the generic no-position message; the transaction is then disposed
                        // without a commit.
                        if (Error != "")
                        {
                            response.success = false;
                            response.message = Error;
                            return response;
                        }
                        response.success = false;
                        response.message = "No hay posición de racks disponibles por favor verifique el ingreso";
                        return response;
                    }


                }



                catch (Exception e)
                {

                    // Undoes any trackings already saved in this call, so a failure partway
                    // through a multi-exam order leaves none of them.
                    await transaction.RollbackAsync();

                    response.success = false;
                    response.message = "Error: " + e.Message;
                    response.prevDateTime = prevDateTime;

                    return response;
                }
            }

        }

        /// <summary>
        /// Returns true when some tracking in the list has the same work order and work-order exam
        /// as model, writing the same result to model.Done; an empty list gives false.
        /// </summary>
        public bool NotDoneExam(WorkOrderExam model, List<TrackingModel> trackingModels)
        {
            model.Done = false;

            foreach (var tracking in trackingModels)
            {
                if (tracking.id_work_order == model.id_work_order)
                    if (tracking.id_work_order_exam == model.id_work_order_exam)
                    {
                        model.Done = true;
                        break;
                    }
            }

            return model.Done;
        }

        /// <summary>
        /// Same matching as NotDoneExam: true when a tracking in the list matches both the work
        /// order and the work-order exam, with the result also left on model.Done.
        /// </summary>
        public bool DoneExam(WorkOrderExam model, List<TrackingModel> trackingModels)
        {
            model.Done = false;

            foreach (var tracking in trackingModels)
            {
                if (tracking.id_work_order == model.id_work_order)
                    if (tracking.id_work_order_exam == model.id_work_order_exam)
                    {
                        model.Done = true;
                        break;
                    }
            }

            return model.Done;
        }
    }
}
