/*
 * Fills in each work order it is given with its profiles, the exams under each profile, its
 * standalone exams and the distinct section names of all those exams, and returns the same objects
 * in input order. Everything is read through _context with a separate query per work order, per
 * profile and per exam. The profile, exam and section lists are filled only when
 * send_results_pacient is true; otherwise they are set to empty lists. Section names are gathered
 * after both exam lists are set, because they are looked up from those lists.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Mutates each element of workOrders in place rather than copying it, so callers holding
        /// the input list see the filled lists too.
        /// </summary>
        public async Task<List<ListFilterWorkOrder>> CreateListWorkOrder(List<ListFilterWorkOrder> workOrders)
        {
            List<ListFilterWorkOrder> lista = new List<ListFilterWorkOrder>();

            foreach (var workOrder in workOrders)
            {

                int id_workOrder = workOrder.id_work_order;
                // Section accumulator for one work order, recreated on each pass so sections from
                // one order never leak into the next.
                List<ListSectionViewModel> listaSec = new List<ListSectionViewModel>();


                // With the flag false the profile list is empty, so the profile-exam and
                // profile-section loops below do nothing for this order.
                if (workOrder.send_results_pacient == false)
                {
                    workOrder.listProfile = new List<ListProfileWorkOrder>();
                }
                else
                {
                    // Profiles linked to this work order, ordered by id_profile, carrying the link
                    // row id that the exam lookup below matches on.
                    workOrder.listProfile = await _context.WorkOrderProfile
                     .OrderBy(p => p.id_profile)
                     .Where(p => p.id_work_order == id_workOrder)
                     .Include(p => p.profile)
                     .Select(p => new ListProfileWorkOrder
                     {
                         id_work_order_profile = p.id_work_order_profile,
                         id_profile = p.profile.id_profile,
                         name_profile = p.profile.name
                     }).ToListAsync();
                }

                if (workOrder != null)
                {
                    foreach (var profileWork in workOrder.listProfile)
                    {
                        // The exam list comes from the profile's definition in ProfileExams, not
                        // from the exams recorded on the work order.
                        var listExamProfile = await _context.ProfileExams
                        .Where(pe => pe.id_profile == profileWork.id_profile)
                        .Include(pe => pe.Exam)
                        .Select(pe => new ListExamWorkOrder
                        {
                            id_exam = pe.id_exam,
                            name = pe.Exam.name,
                            abbreviation = pe.Exam.abbreviation,
                        })
                        .ToListAsync();

                        if (listExamProfile != null)
                        {

                            foreach (var exp in listExamProfile)
                            {
                                // Finds the work order exam row for this exam under this profile
                                // link; when none exists, check_specimen keeps the value the
                                // projection gave it.
                                var exami = await _context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_exam == exp.id_exam).Where(x => x.id_work_order_profile == profileWork.id_work_order_profile).FirstOrDefaultAsync();

                                if (exami != null)
                                {
                                    exp.check_specimen = exami.check_specimen;
                                }
                            }

                            profileWork.listExam = listExamProfile;
                        }


                    }
                }


                if (workOrder.send_results_pacient == false)
                {
                    workOrder.listExam = new List<ListExamWorkOrder>();
                }
                else
                {
                    // Only exams with no profile link are standalone, so exams already shown under
                    // a profile are not listed twice; they are sorted by exam name.
                    var listExa = await _context.WorkOrderExam
                    .OrderBy(e => e.exam.name)
                    .Where(e => e.id_work_order == id_workOrder)
                    .Where(e => e.id_work_order_profile == null)
                    .Include(e => e.exam).Select(e => new ListExamWorkOrder
                    {
                        id_exam = e.exam.id_exam,
                        name = e.exam.name,
                        abbreviation = e.exam.abbreviation,
                        check_specimen = e.check_specimen,
                    }).ToListAsync();
                    workOrder.listExam = listExa;
                }
               


                if (workOrder != null)
                {
                    // The same object that was passed in is added, after both exam lists are set.
                    lista.Add(workOrder);
                }
          

                if (workOrder.listProfile != null)
                {
                    foreach (var profile in workOrder.listProfile)
                    {
                        if (profile.listExam != null)
                        {
                            foreach (var exam in profile.listExam)
                            {
                                var idExam = exam.id_exam;

                                // Looks up the section name of one exam with its own query.
                                var listSection = await _context.Exams
                                .Where(e => e.id_exam == idExam)
                                .Include(e => e.Section)
                                .Select(e => new ListSectionViewModel
                                {
                                    name_section = e.Section.name,
                                }).ToListAsync();

                                if (listSection != null)
                                {
                                    foreach (var section in listSection)
                                    {
                                        // Duplicates are dropped ignoring case: if a profile exam
                                        // gives "Hematology" and a later exam gives "HEMATOLOGY",
                                        // only "Hematology" is kept, with the spelling of the
                                        // first one seen.
                                        if (!listaSec.Any(s => s.name_section.ToUpper() == section.name_section.ToUpper()))
                                        {
                                            var se = new ListSectionViewModel
                                            {
                                                name_section = section.name_section,
                                            };
                                            listaSec.Add(se);

                                        }


                                    }

                                }

                            }
                        }


                    }

                }

                if (workOrder.listExam != null)
                {
                    foreach (var exam in workOrder.listExam)
                    {
                        var id_exam = exam.id_exam;

                        // Same section lookup as for profile exams, adding to the same accumulator
                        // so sections are distinct across both lists.
                        var listSection = await _context.Exams
                        .Where(e => e.id_exam == id_exam)
                        .Include(e => e.Section)
                        .Select(e => new ListSectionViewModel
                        {
                            name_section = e.Section.name,
                        }).ToListAsync();

                        foreach (var section in listSection)
                        {
                            if (!listaSec.Any(s => s.name_section.ToUpper() == section.name_section.ToUpper()))
                            {
                                var se = new ListSectionViewModel
                                {
                                    name_section = section.name_section,
                                };
                                listaSec.Add(se);

                            }
                        }
                    }
                    // listSections is set only inside this block, after both exam loops; with the
                    // flag false it is empty even though the accumulator was built.
                    if (workOrder.send_results_pacient == false)
                    {
                        workOrder.listSections = new List<ListSectionViewModel>();
                    }
                    else
                    {
                        workOrder.listSections = listaSec;
                    }
                    
                }
            }


            // Holds one entry per input work order, in the same order.
            return lista;
        }

      
    }
}
