/*
 * Searches work orders by a text matched against the order number or the patient's joined name,
 * and reshapes the matching exam rows into one entry per order and branch, where the branch can be
 * swapped by a matching ExamBranchesMaquila row. One query loads the matching work order exams
 * with their exam, section, profile, patient and income type, newest order first. The loop then
 * runs more queries per row: one for the ExamBranchesMaquila rule, one for the branch name and,
 * once per new entry, the invoice queries. The accumulating result list is the only shared state:
 * an entry created for one row is found again by later rows of the same order and branch, which
 * add to its lists in place. The method relies on the _context field of the wider WorkOrderService
 * class.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// Returns one entry per work order and branch, for the orders whose order number, or whose
        /// patient name joined as "name paternal maternal", contains the trimmed search text. Each
        /// entry groups the exams, profiles and lab sections that the order has in that branch.
        /// </summary>
        public async Task<List<ListFilterWorkOrder>> SearchWorkOrderFromNim(string nim)
        {
            // Result list, also used as a lookup inside the loop; entries are added in the order
            // their first exam row is met, so with the descending created_at sort the newest
            // orders come first.
            List<ListFilterWorkOrder> listWorkOrderDay = new List<ListFilterWorkOrder>();

            // One round trip loads every matching exam row with the navigation data the loop reads
            // later, such as exam.Section, workOrderProfile.profile, workOrder.patient and
            // workOrder.IncomeType, which the loop never loads itself. Both sides of the match
            // compare against the trimmed search text, so leading or trailing spaces in the input
            // do not change the result.
            var valid_work_order_exam = await _context.WorkOrderExam
                .Include(x => x.exam).ThenInclude(x => x.Section)
                .Include(x => x.workOrderProfile).ThenInclude(x => x.profile)
                .Include(x => x.workOrder).ThenInclude(x => x.patient)
                .Include(x => x.workOrder).ThenInclude(x=>x.IncomeType)
                .OrderByDescending(x => x.workOrder.created_at)
                .Where(x =>
                x.workOrder.nim.Contains(nim.Trim()) ||
                (x.workOrder.patient.name.Trim() + " " +
                x.workOrder.patient.paternal_surname.Trim() + " " +
                x.workOrder.patient.maternal_surname.Trim().ToUpper()
                ).Trim().Contains(nim.Trim())
                ).ToListAsync();

            // Each row is one exam of one order; rows are grouped by order id plus the branch
            // worked out below, not by order alone.
            foreach (var wExams in valid_work_order_exam)
            {
                // Starting values only: both branches below reassign these lists, either to the
                // found entry's own lists or to fresh ones.
                List<ListProfileWorkOrder> listProfiles = new List<ListProfileWorkOrder>();
                List<ListExamWorkOrder> listExams = new List<ListExamWorkOrder>();
                List<ListSectionViewModel> listSections = new List<ListSectionViewModel>();

                int id_exam = wExams.id_exam;

                // Defaults to the order's own branch and is replaced only when an
                // ExamBranchesMaquila row matches.
                var id_new_branch = wExams.workOrder.id_branch;

                // The rule is keyed by the order's branch as origin and by this exam; the first
                // match wins if several exist, and BranchDestination is included because its name
                // is copied into each exam entry.
                var valid_maquila = await _context.ExamBranchesMaquila
                            .Include(x => x.BranchDestination)
                            .Where(x => x.id_branch_origin == wExams.workOrder.id_branch &&
                                 x.id_exam == id_exam
                            ).FirstOrDefaultAsync();

                // Example: an order in branch 1 with exams A and B, where only B has a rule to
                // branch 3, gives id_new_branch 1 for A and 3 for B, so the order appears as two
                // entries.
                if (valid_maquila != null)
                {
                    id_new_branch = valid_maquila.id_branch_destination;
                }

                // An entry is reused when its stored branch equals this exam's branch, id_new_branch,
                // so the exams an order sends to one branch share one entry.
                var valid_work_order = listWorkOrderDay.Where(x =>
                x.id_work_order == wExams.workOrder.id_work_order &&
                x.id_brach == id_new_branch
                ).FirstOrDefault();

                // Loaded for every row, though its name is only used when a new entry is created;
                // a missing branch leaves name_branch empty instead of failing.
                var data_branch = await _context.Branch.Where(x => x.id_branch == id_new_branch).FirstOrDefaultAsync();

                if (valid_work_order != null)
                {
                    // These assignments share the entry's list objects, so the Add calls below
                    // change the entry already stored in listWorkOrderDay without adding it again.
                    listProfiles = valid_work_order.listProfile;
                    listExams = valid_work_order.listExam;
                    listSections = valid_work_order.listSections;

                    // A non-null id_work_order_profile means the exam was ordered as part of a
                    // profile, so it is filed under that profile instead of the entry's loose
                    // exams.
                    if (wExams.id_work_order_profile != null)
                    {
                        // Profiles are matched by work order profile id, so exams of the same
                        // ordered profile in the same branch end up in one ListProfileWorkOrder.
                        var valid_work_order_profile = listProfiles.Where(x => x.id_work_order_profile == wExams.id_work_order_profile).FirstOrDefault();

                        if (valid_work_order_profile != null)
                        {
                            // The maquila fields mirror valid_maquila: true with the destination's
                            // name and id when a rule matched, otherwise false, an empty name and
                            // a null id.
                            valid_work_order_profile.listExam.Add(new ListExamWorkOrder()
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = (valid_maquila != null) ? true : false,
                                branch_maquila = (valid_maquila != null)? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = (valid_maquila != null) ? valid_maquila.id_branch_destination : (int?)null,
                                id_work_order_exam = wExams.id_work_order_exam
                            });
                        }
                        else
                        {
                            // First exam of this profile in this entry: the profile is created
                            // with that exam as its only member, and later exams of it take the
                            // branch above.
                            listProfiles.Add(new ListProfileWorkOrder()
                            {
                                id_work_order_profile = (int)wExams.id_work_order_profile,
                                id_profile = wExams.workOrderProfile.id_profile,
                                name_profile = wExams.workOrderProfile.profile.name,
                                is_urgent = wExams.workOrderProfile.is_urgent,
                                listExam = new List<ListExamWorkOrder>() {
                                    new ListExamWorkOrder()
                                    {
                                    id_exam = wExams.id_exam,
                                    name = wExams.exam.name,
                                    abbreviation = wExams.exam.abbreviation,
                                    check_specimen = wExams.check_specimen,
                                    is_urgent = wExams.is_urgent,
                                    is_critic = wExams.exam.is_critic,
                                        
                                    is_maquila = (valid_maquila != null)? true : false,
                                    branch_maquila = (valid_maquila != null) ? valid_maquila.BranchDestination.name : "",
                                    id_branch_maquila = (valid_maquila != null) ? valid_maquila.id_branch_destination : (int?)null,
                                    id_work_order_exam = wExams.id_work_order_exam
                                    }
                                }
                            });
                        }
                    }
                    else
                    {
                        // Exams ordered on their own go straight into the entry's exam list with
                        // no duplicate check, one item per row.
                        listExams.Add(new ListExamWorkOrder()
                        {
                            id_exam = wExams.id_exam,
                            name = wExams.exam.name,
                            abbreviation = wExams.exam.abbreviation,
                            check_specimen = wExams.check_specimen,
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = (valid_maquila != null) ? true : false,
                            branch_maquila = (valid_maquila != null) ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = (valid_maquila != null) ? valid_maquila.id_branch_destination : (int?) null,
                            id_work_order_exam = wExams.id_work_order_exam
                        });
                    }

                    // Sections are de-duplicated by upper-cased name, so "Hematology" and
                    // "HEMATOLOGY" count once and the first spelling seen is kept.
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel()
                        {
                            name_section =  wExams.exam.Section.name
                        });
                    }

                    
                }
                else
                {
                    // No entry yet for this order and branch: fresh lists are built and attached
                    // to a new entry at the end of this block.
                    listProfiles = new List<ListProfileWorkOrder>();
                    listExams = new List<ListExamWorkOrder>();
                    listSections = new List<ListSectionViewModel>();
                    // With empty lists there is nothing to match, so a profile exam always starts
                    // a new profile here.
                    if (wExams.id_work_order_profile != null)
                    {
                        listProfiles.Add(new ListProfileWorkOrder()
                        {
                            id_work_order_profile = (int)wExams.id_work_order_profile,
                            id_profile = wExams.workOrderProfile.id_profile,
                            name_profile = wExams.workOrderProfile.profile.name,
                            is_urgent = wExams.workOrderProfile.is_urgent,
                            listExam = new List<ListExamWorkOrder>() {
                                    new ListExamWorkOrder()
                                    {
                                    id_exam = wExams.id_exam,
                                    name = wExams.exam.name,
                                    abbreviation = wExams.exam.abbreviation,
                                    check_specimen = wExams.check_specimen,
                                    is_urgent = wExams.is_urgent,
                                    is_critic = wExams.exam.is_critic,

                                    is_maquila = (valid_maquila != null)? true : false,
                                    branch_maquila = (valid_maquila != null) ? valid_maquila.BranchDestination.name : "",
                                    id_branch_maquila = (valid_maquila != null) ? valid_maquila.id_branch_destination : (int?)null,
                                    id_work_order_exam = wExams.id_work_order_exam
                                    }
                                }
                        });
                    }
                    else
                    {
                        listExams.Add(new ListExamWorkOrder()
                        {
                            id_exam = wExams.id_exam,
                            name = wExams.exam.name,
                            abbreviation = wExams.exam.abbreviation,
                            check_specimen = wExams.check_specimen,
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = (valid_maquila != null) ? true : false,
                            branch_maquila = (valid_maquila != null) ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = (valid_maquila != null) ? valid_maquila.id_branch_destination : (int?)null,
                            id_work_order_exam = wExams.id_work_order_exam
                        });
                    }

                    // Same case-insensitive check as above; on a fresh list it always adds the
                    // section.
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel()
                        {
                            name_section = wExams.exam.Section.name
                        });
                    }

                    // Invoice state is worked out only when an entry is created, so an order split
                    // across two branches is looked up once per entry.
                    var valid_invoice = false;
                    string UUID = "";
                    string is_send_email = "";
                    // Invoices are searched by the order's patient when it has one, and only
                    // otherwise by its company; in both cases the detail must also point at this
                    // work order.
                    if (wExams.workOrder.id_patient != null)
                    {
                        // Including the invoice header lets each detail's UUID and is_send_invoice
                        // be read without further queries.
                        var valid_invoices = await _context.InvoiceDetails
    .Include(x => x.Invoices).Where(x => x.Invoices.id_patient == wExams.workOrder.id_patient)
    .Where(x => x.id_work_order == wExams.workOrder.id_work_order).ToListAsync();

                        // Any matching detail marks the entry as invoiced.
                        if (valid_invoices.Count() > 0)
                        {
                            valid_invoice = true;
                            foreach (var item in valid_invoices)
                            {
                                // Takes the first detail's UUID that is not an empty string; if
                                // that value is null the variable stays null, since null does not
                                // equal the empty string, so later details are ignored.
                                if (UUID == "")
                                {
                                    UUID = item.Invoices.UUID;
                                }

                                // The first detail always sets this to "1" or "0", so later
                                // details never change it; any is_send_invoice value other than
                                // true gives "0".
                                if (is_send_email == "")
                                {
                                    is_send_email = (item.Invoices.is_send_invoice == true) ? "1" : "0";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a patient the company is tried; with neither, valid_invoice
                        // stays false, UUID stays empty and is_send_email ends false.
                        if (wExams.workOrder.id_company != null)
                        {
                            var valid_invoices = await _context.InvoiceDetails
    .Include(x => x.Invoices).Where(x => x.Invoices.id_company == wExams.workOrder.id_company)
    .Where(x => x.id_work_order == wExams.workOrder.id_work_order).ToListAsync();
                            if (valid_invoices.Count() > 0)
                            {
                                valid_invoice = true;
                                foreach (var item in valid_invoices)
                                {
                                    if (UUID == "")
                                    {
                                        UUID = item.Invoices.UUID;
                                    }
                                    if (is_send_email == "")
                                    {
                                        is_send_email = (item.Invoices.is_send_invoice == true) ? "1" : "0";
                                    }
                                }
                            }
                        }
                    }
                        

                    // The new entry holds the lists built above, so later rows of the same order
                    // and branch find it and add to them. An empty nim is stored as null, the
                    // admission date as day/month/year of created_at, and the patient name as the
                    // untrimmed joined name, or empty when no patient is loaded; is_send_email is
                    // true only for "1".
                    listWorkOrderDay.Add(new ListFilterWorkOrder()
                    {
                        nim = (wExams.workOrder.nim == "") ? null : wExams.workOrder.nim,
                        admision_date = wExams.workOrder.created_at.Date.ToString("dd/MM/yyyy"),

                        name_patient = wExams.workOrder.patient == null ? "" : wExams.workOrder.patient.name + " " + wExams.workOrder.patient.paternal_surname + " " + wExams.workOrder.patient.maternal_surname,
                        id_brach = id_new_branch,
                        name_branch = (data_branch!= null) ? data_branch.name : "",
                        id_work_order = wExams.id_work_order,
                        income_type = wExams.workOrder.IncomeType.name,
                        listExam = listExams,
                        listProfile = listProfiles,
                        listSections = listSections,
                        valid_invoice = valid_invoice,
                        UUID = UUID,
                        is_send_email = (is_send_email == "1") ? true:false
                    });
                }
            }

            // Each entry holds every exam row of its order that falls in its branch, because the
            // filter tests only order and patient fields, not exam fields.
            return listWorkOrderDay;
        }

    }


}
