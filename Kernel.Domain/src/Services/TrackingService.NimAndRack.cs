/*
 * Reads and updates specimen trackings through `_context`, built around open trackings (null
 * `end_time`) that are tied to work order exams. Open trackings for a user and process are matched
 * to their non-cancelled exam in a section, turned into TrackingModel rows and grouped by nim,
 * either in one list or per rack. Other methods start trackings in a batch under one rack
 * availability record, build today's nim summary with counts, check whether a nim can be refused,
 * and mark work orders refused. Several methods call SaveChangesAsync inside loops, so each change
 * is committed as it is made rather than in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using System.Net.Http;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;

using Kernel.Entities.Configuration;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Data;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO.Configuration.Trackings;

namespace Kernel.Domain.Services
{
    public partial class TrackingService : ITrackingService
    {

        /// <summary>
        /// Returns the user's open trackings for the process, keeping only those whose exam belongs
        /// to the given section and is not cancelled, grouped by nim.
        /// </summary>
        public async Task<List<TrackingGroupByNim>> GetTrackings(int id_user, int id_section, int id_process)
        {
            List<Tracking> trackings = await _context.Trackings
                .Where(x => x.id_user == id_user)
                .Where(x => x.id_process == id_process)
                .Where(x => x.end_time == null)
                .ToListAsync();

            // The section is looked up once, and its id is used in every exam filter inside the
            // loop below.
            Section section = await _context.Sections.Where(x => x.id_section == id_section).FirstOrDefaultAsync();

            List<TrackingModel> list_trackings = new List<TrackingModel>();

            foreach (var item in trackings)
            {
                // Trackings with no work order are skipped and never appear in the result.
                if (item.id_work_order != null)
                {
                    WorkOrder work_order = await _context.WorkOrder.Where(x => x.id_work_order == item.id_work_order).FirstOrDefaultAsync();
                    // Matching on both the work order and the work order exam id ties each
                    // tracking to at most one exam; if several rows match, FirstOrDefault takes
                    // the first.
                    WorkOrderExam work_order_exam = await _context.WorkOrderExam.Include(x => x.exam).ThenInclude(x => x.Section)
                        .Where(x => x.id_work_order == item.id_work_order)
                        .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                        .Where(x => x.exam.id_section == section.id_section)
                        .Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado)
                        .FirstOrDefaultAsync();

                    // A tracking whose exam is in another section or is cancelled yields no row
                    // here.
                    if (work_order_exam != null)
                    {
                        list_trackings.Add(new TrackingModel()
                        {
                            end_time = item.end_time,
                            id_process = item.id_process,
                            id_section = id_section,
                            id_tracking = item.id_tracking,
                            id_user = item.id_user,
                            init_time = item.init_time,
                            minutes = item.minutes,
                            nim = item.nim,
                            name = work_order_exam.exam.name,
                            code = work_order_exam.exam.id_exam.ToString()
                        });
                    }
                }
            }

            // GroupBy keeps the order in which nims first appear, so trackings with nims A, B, A
            // give group A with two exams, then group B with one.
            var query_nim = list_trackings.GroupBy(x => x.nim);

            var list_model = new List<TrackingGroupByNim>();

            foreach (var line in query_nim)
            {
                list_model.Add(new TrackingGroupByNim()
                {
                    nim = line.First().nim,
                    exams = line.ToList(),
                });
            }

            return list_model;
        }

        /// <summary>
        /// Deletes open trackings whose work order no longer exists, then returns, for each rack
        /// that still has an open tracking, its trackings in the section grouped by nim.
        /// </summary>
        public async Task<List<TrackingsGroupByRack>> GetTrackingsFromRacks(int id_user, int id_section,
            int id_process)
        {
            // These open trackings are used only by the cleanup pass below, not to build the
            // response.
            List<Tracking> trackings = await _context.Trackings
                .Where(x => x.id_user == id_user && x.id_process == id_process && x.end_time == null).ToListAsync();

            // Every rack is loaded with its availability records, their trackings and those
            // trackings' exams, so the loops below read navigation properties instead of querying
            // per rack.
            List<Rack> racks = await _context.Racks.Include(x => x.racks_available).ThenInclude(x => x.Tracking)
                .ThenInclude(x => x.WorkOrderExams).ToListAsync();

            // eliminar trackings que ya no estan ocupados
            foreach (var item in trackings)
            {
                if (item.id_work_order != null)
                {
                    var validate_work_order = await _context.WorkOrder.Where(x => x.id_work_order == item.id_work_order)
                        .FirstOrDefaultAsync();

                    // The tracking is removed and saved at once, one save per orphaned tracking.
                    if (validate_work_order == null)
                    {
                        _context.Trackings.Remove(item);
                        await _context.SaveChangesAsync();
                    }
                }
            }

            // A rack is kept when at least one of its availability records has an open tracking;
            // the loop below then reads every tracking of those records, open or closed and of any
            // user or process.
            racks = racks.Where(x => x.racks_available.Any(a => a.Tracking.Any(a => a.end_time == null))).ToList();

            var response_list = new List<TrackingsGroupByRack>();
            foreach (var rack in racks)
            {
                var trackings_models = new List<TrackingModel>();
                foreach (var rack_available in rack.racks_available)
                {
                    foreach (var track in rack_available.Tracking)
                    {
                        if (track.id_work_order != null)
                        {
                            var work_order = await _context.WorkOrder.Where(x => x.id_work_order == track.id_work_order)
                                .FirstOrDefaultAsync();
                            // Here the section filter uses the id_section argument directly, with
                            // no section lookup.
                            var work_order_exam = await _context.WorkOrderExam.Include(x => x.exam)
                                .ThenInclude(x => x.Section)
                                .Where(x => x.id_work_order == track.id_work_order)
                                .Where(x => x.id_work_order_exam == track.id_work_order_exam)
                                .Where(x => x.exam.id_section == id_section)
                                .Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                .FirstOrDefaultAsync();

                            if (work_order_exam != null)
                            {
                                trackings_models.Add(new TrackingModel()
                                {
                                    end_time = track.end_time,
                                    id_process = track.id_process,
                                    id_section = id_section,
                                    id_tracking = track.id_tracking,
                                    id_user = track.id_user,
                                    init_time = track.init_time,
                                    minutes = track.minutes,
                                    nim = track.nim,
                                    name = work_order_exam.exam.name,
                                    code = work_order_exam.exam.id_exam.ToString()
                                });
                            }
                        }
                    }
                }

                // Grouping by nim is done separately for each rack, so a nim spread over two racks
                // appears under both.
                var query_nim = trackings_models.GroupBy(x => x.nim);

                var list_model = new List<TrackingGroupByNim>();

                foreach (var line in query_nim)
                {
                    list_model.Add(new TrackingGroupByNim()
                    {
                        nim = line.First().nim,
                        exams = line.ToList(),
                    });
                }

                // Each rack kept by the filter above is added, even when none of its trackings
                // match the section and its nim list is empty.
                response_list.Add(new TrackingsGroupByRack()
                {
                    id_rack = rack.id_rack,
                    rack_name = rack.name,
                    group_nim_model = list_model
                });
            }

            return response_list;
        }

        /// <summary>
        /// Starts every tracking in the list under a single rack availability record; the list must
        /// not be empty and its first item must carry an id_rack, or First and Value throw.
        /// </summary>
        public async Task<ResponseViewModel> InitTrackingFromRack(ListTrackingFromRackModel model)
        {
            ResponseViewModel respuesta = new ResponseViewModel();

            var validate_tracking = model.list_trackings.First();
            var id_rack = validate_tracking.id_rack.Value;
            // The newest open availability record of the rack (null end_time, highest id) is
            // reused when one exists.
            var rack_available = await _context.RackAvailables.Where(x => x.id_rack == id_rack && x.end_time == null)
                .OrderByDescending(x => x.id_rack_available).FirstOrDefaultAsync();
            var rackAvailable = new RackAvailable();
            if (rack_available == null)
            {
                rackAvailable.id_rack = id_rack;
                rackAvailable.init_time = DateTime.Now;
                // A new availability record starts with actual position -1 and ultimate position
                // 0.
                rackAvailable.actual_position_process = -1;
                rackAvailable.ultimate_position_process = 0;
                _context.RackAvailables.Add(rackAvailable);
                // The new record is saved before the loop so its key can be passed to each
                // InitTracking call.
                await _context.SaveChangesAsync();
            }
            else
            {
                rackAvailable = rack_available;
            }

            foreach (var item in model.list_trackings)
            {
                // Each call replaces the response, so only the last item's response is returned.
                respuesta = await InitTracking(item, rackAvailable.id_rack_available);
            }

            return respuesta;
        }

        /// <summary>
        /// Builds today's list of nims the user tracked in the process, with status flags for nims
        /// that have a process 3 tracking, plus counts of refused and non-refused nims.
        /// </summary>
        public async Task<TrackingViewsNim> DetailNimTracking(int id_user, int id_process)
        {
            var detal_nim_tracking = new TrackingViewsNim();
            var listN = new List<TrackingListNim>();
            int countNim = 0;
            int countNimR = 0;

            // The window runs from midnight today to now; at 14:30 it covers trackings created
            // from 00:00 to 14:30 of the same day.
            string hoy = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00";
            // Grouping by nim and selecting the key gives each nim once.
            List<string>? listNim = await _context.Trackings.OrderByDescending(x => x.created_at)
                .Where(x => x.id_user == id_user && x.id_process == id_process &&
                            x.created_at >= DateTime.Parse(hoy) && x.created_at <= DateTime.Now)
                .GroupBy(x => x.nim)
                .Select(x => x.Key)
                .ToListAsync();

            foreach (var item in listNim)
            {
                // This tracking is fetched by nim alone, across any user and process, and supplies
                // the id, user and refused flag shown for the nim.
                var nim = await _context.Trackings.Where(x => x.nim == item).FirstOrDefaultAsync();
                // Whether the nim has any tracking in process 3 decides which of the two entry
                // shapes below is built.
                var lineProcess = await _context.Trackings.Where(x => x.nim == item && x.id_process == 3)
                    .ToListAsync();
                var dataNim = await _context.WorkOrder.Include(x => x.WorkOrderExams).Where(x => x.nim == item)
                    .ToListAsync();
                bool complete = false;
                bool completeFlebotomia = false;
                bool isMic = false;

                if (nim != null)
                {
                    // Without a process 3 tracking the entry carries only ids and the refused
                    // flag; enviado and the status flags stay at their defaults.
                    if (lineProcess.Count == 0)
                    {
                        listN.Add(new TrackingListNim()
                        {
                            id_tracking = nim.id_tracking,
                            id_user = nim.id_user,
                            nim = nim.nim,
                            is_refused = nim.is_refused,
                        });
                        // Each work order overwrites the flags, so the last one in dataNim decides
                        // them; a first order with an unrefused exam followed by one with all
                        // exams refused leaves complete false.
                        foreach (var line in dataNim)
                        {
                            if (line.WorkOrderExams.Any(x => x.refused_check_specimen == false))
                            {
                                complete = true;
                            }
                            else
                            {
                                complete = false;
                            }

                            // isMic is true only when no exam lacks a mic detail sample, which
                            // also holds for a work order with no exams.
                            if (line.WorkOrderExams.Any(x => x.id_mic_detail_sample == null))
                            {
                                isMic = false;
                            }
                            else
                            {
                                isMic = true;
                            }
                        }

                        foreach (var line in dataNim)
                        {
                            if (line.WorkOrderExams.Any(x => x.is_send1 == true || x.is_send2 == true))
                            {
                                completeFlebotomia = true;
                            }
                            else
                            {
                                completeFlebotomia = false;
                            }
                        }
                    }
                    else
                    {
                        // With a process 3 tracking, the entry is marked "recibido" and carries
                        // the flags computed from the last work order.
                        foreach (var line in dataNim)
                        {
                            if (line.WorkOrderExams.Any(x => x.refused_check_specimen == false))
                            {
                                complete = true;
                            }
                            else
                            {
                                complete = false;
                            }
                        }

                        foreach (var line in dataNim)
                        {
                            // completeFlebotomia is false when any exam was sent at step 2 but not
                            // yet at step 3, and true otherwise.
                            if (line.WorkOrderExams.Any(x => x.is_send2 == true && (x.is_send3 == null || x.is_send3 == false)))
                            {
                                completeFlebotomia = false;
                            }
                            else
                            {
                                completeFlebotomia = true;
                            }

                            if (line.WorkOrderExams.Any(x => x.id_mic_detail_sample == null))
                            {
                                isMic = false;
                            }
                            else
                            {
                                isMic = true;
                            }
                        }

                        listN.Add(new TrackingListNim()
                        {
                            id_tracking = nim.id_tracking,
                            id_user = nim.id_user,
                            nim = nim.nim,
                            is_refused = nim.is_refused,
                            enviado = "recibido",
                            complete = complete,
                            completeFlebotomia = completeFlebotomia,
                            isMic = isMic
                        });
                    }

                    // Every nim with a tracking is counted once, as refused when is_refused is
                    // true and as non-refused otherwise.
                    if (nim.is_refused == true)
                    {
                        countNimR++;
                    }
                    else
                    {
                        countNim++;
                    }
                }
            }

            detal_nim_tracking.TrackingListNim = listN;
            detal_nim_tracking.total_nim = countNim;
            detal_nim_tracking.total_refused = countNimR;
            return detal_nim_tracking;
        }

        /// <summary>
        /// Checks that the user received the nim and has not refused it, then returns the patient
        /// of its work order.
        /// </summary>
        public async Task<List<ListPatient>> StateFromNim(DataNimViewModel model)
        {
            var list_exams = new List<ListPatient>();
            // Because id_process must equal both model.id_process and 0, the list can only be
            // non-empty when model.id_process is 0, and holds at most one key since the nim is
            // fixed.
            List<string>? listNim = await _context.Trackings
                .Where(x => x.nim == model.nim && x.id_process == model.id_process && x.id_user == model.id_user && x.id_process == 0)
                .GroupBy(x => x.nim)
                .Select(x => x.Key)
                .ToListAsync();

            var validate_nim_recibido = await _context.Trackings.Where(a => a.nim == model.nim && a.id_user == model.id_user).FirstOrDefaultAsync();

            var validate_nim_recibido_u = await _context.Trackings.Where(a => a.nim == model.nim && a.id_user == model.id_user && a.is_refused == true).FirstOrDefaultAsync();

            // Any tracking of this nim by this user counts as received; without one the sample
            // cannot be refused.
            if (validate_nim_recibido == null)
                throw new KernelNotFoundException("No ha recibido esta muestra y no se podra rechazar");

            // A single refused tracking of this nim by this user blocks refusing it again.
            if (validate_nim_recibido_u != null)
                throw new KernelNotFoundException("Esta muestra ya fue rechazada ya no podra rechazarla nuevamente");

            foreach (var item in listNim)
            {
                // The first work order with this nim is projected to its nim, id and the patient's
                // name, paternal and maternal surnames joined by spaces.
                var nim = await _context.WorkOrder.Include(x => x.WorkOrderExams)
                    .Include(x => x.patient)
                    .Where(x => x.nim == model.nim)
                    .Select(x => new ListPatient
                    {
                        nim = x.nim,
                        name = x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname,
                        id_workOrder = x.id_work_order
                    }).FirstOrDefaultAsync();
                // When no work order has this nim, null is added to the list.
                list_exams.Add(nim);
            }

            return list_exams;
        }

        /// <summary>
        /// Marks every exam and tracking of each given work order as refused, recording the return
        /// reason on the trackings.
        /// </summary>
        public async Task<string> RefusedNimPatient(List<DataRefusedViewModel> model)
        {
            foreach (var item in model)
            {
                // Every exam of the work order has its refusal flag set and its specimen check and
                // all three send flags cleared.
                var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order == item.id_work_order)
                    .ToListAsync();
                if (work_order_exam != null)
                {
                    foreach (var line in work_order_exam)
                    {
                        line.refused_check_specimen = true;
                        line.check_specimen = false;
                        line.is_send1 = false;
                        line.is_send3 = false;
                        line.is_send2 = false;
                        // Saving after each exam commits the changes one exam at a time.
                        await _context.SaveChangesAsync();
                    }
                }

                // Every tracking of the work order is flagged refused with the item's return
                // reason, whoever created it.
                var tracking = await _context.Trackings.Where(a => a.id_work_order == item.id_work_order).ToListAsync();

                if (tracking.Count > 0)
                {
                    foreach (var line in tracking)
                    {
                        line.is_refused = true;
                        line.id_return_reason = item.id_return_reason;
                        await _context.SaveChangesAsync();
                    }
                }
            }

            // The same fixed text is returned whenever the loop completes; failures surface only
            // as exceptions.
            return "Exito";
        }
    }
}
