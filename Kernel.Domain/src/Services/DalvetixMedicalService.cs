/*
 * Reads a company's patients, one patient's work orders grouped by exams and profiles, and lab
 * result output for a single order. List and ListFilter first resolve the company by its code and
 * throw KernelNotFoundException if none matches. ListFilter walks exam rows newest first and sends
 * each exam to a destination branch when a maquila rule exists for its origin branch and exam. It
 * then merges the rows into one entry per work order and branch. DownloadLaboratoryPDF only checks
 * that a matching work order exists, then returns the string built by the injected print result
 * service.
 */
namespace Kernel.Domain.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Configuration;
    using Microsoft.IdentityModel.Tokens;
    using Kernel.Domain.DTO.Apis.DalvetixMedicalApi;
    using Kernel.Domain.Exceptions;
    using Kernel.Domain.Interfaces;
    using Kernel.Domain.DTO.Apis;
    using Kernel.Domain.DTO.Configuration.WorkOrder;
    using Kernel.Data;
    using Kernel.Entities.Configuration;
    using System;

    /// <summary>
    /// Keeps no state of its own beyond the injected dependencies, so each call queries the shared
    /// DbContextKernel again.
    /// </summary>
    public class DalvetixMedicalService : IDalvetixMedicalService
    {
        private readonly IConfiguration _config;
        private readonly DbContextKernel _context;
        /// <summary>
        /// Used only by DownloadLaboratoryPDF, which hands result generation to it once the work
        /// order check passes.
        /// </summary>
        private readonly IPrintResultService _printresultservice;

        public DalvetixMedicalService(DbContextKernel context,
            IConfiguration config, 
            IPrintResultService printresultservice)
        {
            _context = context;
            _config = config;
            _printresultservice = printresultservice;
        }

        /// <summary>
        /// Returns one entry per distinct patient across the company's work orders, in the order
        /// the orders come back from the database.
        /// </summary>
        public async Task<List<ListPatientTemp>> List(string code)
        {
            List<ListPatientTemp> list_pat_temp = new List<ListPatientTemp>();
            // When several companies share the code, the first one returned is used.
            var company = await _context.Company
                .Where(s => s.code == code)
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KernelNotFoundException("No se encontro la empresa.");
            }

            // Include loads each order's patient in the same query, because the loop copies the
            // patient's fields into the result.
            List<WorkOrder> list_work_order = await _context.WorkOrder
                .Include(s => s.patient)
                .Where(s => s.id_company == company.id_company)
                .ToListAsync();
            // A company with no work orders is reported as not found instead of getting an empty
            // list.
            if (list_work_order.Count() == 0)
            {
                throw new KernelNotFoundException("No existen empleados registrados.");
            }
            foreach (var item in list_work_order)
            {
                // Deduplicates by id_patient with a linear scan. For orders of patients 5, 7, 5
                // the result holds 5 then 7, and the second order of patient 5 adds nothing.
                if(list_pat_temp.Where(x => x.id_patient == item.id_patient).Count() == 0)
                {
                    list_pat_temp.Add(new ListPatientTemp {
                        id_patient = item.id_patient,
                        id_gender = item.patient.id_gender,
                        id_state = item.patient.id_state,
                        id_municipality = item.patient.id_municipality,
                        paternal_surname = item.patient.paternal_surname,
                        maternal_surname = item.patient.maternal_surname,
                        name = item.patient.name,
                        birthday = item.patient.birthday,
                        curp = item.patient.curp,
                        address = item.patient.address,
                        cp = item.patient.cp,
                        colony = item.patient.colony,
                        phone = item.patient.phone,
                        email = item.patient.email
                    });
                }   
            }
            return list_pat_temp;
        }

        /// <summary>
        /// Builds the work order view for one patient within one company by folding each
        /// WorkOrderExam row into an entry keyed by work order and effective branch.
        /// </summary>
        public async Task<List<ListFilterWorkOrderPatient>> ListFilter(int id_patient, string code)
        {
            List<ListFilterWorkOrderPatient> listWorkOrderDay = new List<ListFilterWorkOrderPatient>();
            List<ListWorkOrdersExams> listOrderExams = new List<ListWorkOrdersExams>();
            var company = await _context.Company
                .Where(s => s.code == code)
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KernelNotFoundException("No se encontro la empresa.");
            }    

            // The patient is checked without regard to company. An existing patient with no orders
            // in this company therefore yields an empty list, not an exception.
            var valid_patient = await _context.Patients.Where(s => s.id_patient == id_patient).FirstOrDefaultAsync();
            if (valid_patient == null)
            {
                throw new KernelNotFoundException("El Paciente no existe.");
            }

            // The Includes load the profile, patient, income type and exam section that the loop
            // reads. Ordering by order creation time puts the newest work orders first in the
            // result.
            List<WorkOrderExam> list_work_order_exams = await _context.WorkOrderExam
            .Include(x => x.workOrderProfile).ThenInclude(x => x.profile)
            .Include(x => x.workOrder).ThenInclude(x => x.patient)
            .Include(x => x.workOrder).ThenInclude(x => x.IncomeType)
            .Include(x => x.exam).ThenInclude(x => x.Section)
            .Where(x => x.workOrder != null)
            .Where(x => x.workOrder.id_patient == id_patient)
            .Where(x => x.workOrder.id_company == company.id_company)
            .OrderByDescending(x => x.workOrder.created_at)
            .ToListAsync();

            foreach (var wExams in list_work_order_exams)
            {
                List<ListProfileWorkOrderPatient> listProfile = new List<ListProfileWorkOrderPatient>();
                List<ListExamWorkOrderPatient> listExam = new List<ListExamWorkOrderPatient>();
                List<ListSectionViewModel> listSections = new List<ListSectionViewModel>();

                int id_exam = wExams.id_exam;
                // Starts as the order's own branch and is replaced below when the exam is sent out
                // to another branch.
                int id_new_branch = wExams.workOrder.id_branch;

                // Runs one query per exam row, matched on origin branch and exam. If several rules
                // match, the first one returned decides the destination.
                var valid_maquila = await _context.ExamBranchesMaquila
                .Include(x =>x.BranchDestination)
                .Where(x => x.id_branch_origin == wExams.workOrder.id_branch && x.id_exam == id_exam)
                .FirstOrDefaultAsync();

                if(valid_maquila != null)
                {
                    // Example: an order at branch 3 with exam 10 and a rule sending exam 10 from 3
                    // to 8 groups that exam under branch 8. The order's other exams stay under
                    // branch 3, so one order can produce two entries.
                    id_new_branch = valid_maquila.id_branch_destination;
                }

                // Entries are keyed by the pair of work order id and effective branch, not by work
                // order alone.
                var valid_work_order = listWorkOrderDay.Where(x => x.id_work_order == wExams.workOrder.id_work_order 
                && x.id_brach == id_new_branch).FirstOrDefault();

                // The branch name is only read when a new entry is created below.
                var valid_branch = await _context.Branch.Where(x => x.id_branch == id_new_branch).FirstOrDefaultAsync();

                if (valid_work_order != null)
                {
                    // When the entry already has items, these locals are the entry's own lists, so
                    // adding to them changes the entry in place. Otherwise they are fresh lists
                    // that must be assigned back.
                    listProfile = valid_work_order.listProfile.Count > 0 ? valid_work_order.listProfile : new List<ListProfileWorkOrderPatient>();
                    listExam = valid_work_order.listExam.Count > 0 ? valid_work_order.listExam : new List<ListExamWorkOrderPatient>();
                    listSections = valid_work_order.listSections;
                    if (wExams.id_work_order_profile != null)
                    {
                        
                        // Looks for a profile group already in this entry with the same work order
                        // profile id.
                        var valid_profile = listProfile.Where(x => x.id_work_order_profile == wExams.id_work_order_profile).FirstOrDefault();
                        if (valid_profile != null)
                        {
                            // Appends to the existing profile's exam list, which the entry holds
                            // by reference, so no reassignment is needed.
                            valid_profile.listExam.Add(new ListExamWorkOrderPatient
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila != null ? true:false,
                                branch_maquila= valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila= valid_maquila != null ? valid_maquila.id_branch_destination : null,
                                id_work_order_exam = wExams.id_work_order_exam,
                                refused_check_specimen = wExams.refused_check_specimen,
                                is_imagnoly = wExams.exam.Section.is_imagenology,
                            });
                        }
                        else
                        {
                            // A fresh list keeps this new profile's exams apart from the entry's
                            // standalone exams held in listExam.
                            listExam = new List<ListExamWorkOrderPatient>();
                            listExam.Add(new ListExamWorkOrderPatient
                            {
                                id_exam = wExams.id_exam,
                                name = wExams.exam.name,
                                abbreviation = wExams.exam.abbreviation,
                                check_specimen = wExams.check_specimen,
                                is_urgent = wExams.is_urgent,
                                is_critic = wExams.exam.is_critic,
                                is_maquila = valid_maquila != null ? true : false,
                                branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                                id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                                id_work_order_exam = wExams.id_work_order_exam,
                                refused_check_specimen = wExams.refused_check_specimen,
                                is_imagnoly = wExams.exam.Section.is_imagenology,
                            });

                            listProfile.Add(new ListProfileWorkOrderPatient
                            {
                                id_work_order_profile = wExams.id_work_order_profile.Value,
                                id_profile = wExams.workOrderProfile.id_profile,
                                name_profile = wExams.workOrderProfile.profile.name,
                                is_urgent = wExams.workOrderProfile.is_urgent,
                                listExam = listExam,
                                name = wExams.workOrderProfile.profile.name
                            });

                            // Needed when listProfile was created fresh at the top of this branch,
                            // because the entry would otherwise never see the new profile.
                            valid_work_order.listProfile = listProfile;
                        }
                    }
                    else
                    {
                        // Exams without a work order profile go into the entry's standalone exam
                        // list.
                        listExam.Add(new ListExamWorkOrderPatient
                        {
                            id_exam = wExams.id_exam,
                            name = wExams.exam.name,
                            abbreviation = wExams.exam.abbreviation,
                            check_specimen = wExams.check_specimen,
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen= wExams.refused_check_specimen,
                            is_imagnoly = wExams.exam.Section.is_imagenology,
                        });

                        // Reassigning covers the case where the entry's list was empty and
                        // listExam is a new list.
                        valid_work_order.listExam = listExam;

                    }

                    // Section names are compared in upper case, so "Química" and "QUÍMICA" count
                    // as one section. listSections is the entry's own list, so Add updates the
                    // entry directly.
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel {
                            name_section = wExams.exam.Section.name
                        });
                    }
                }
                else
                {
                    // First row for this work order and branch pair: every list starts empty and a
                    // new entry is built from this row.
                    listProfile = new List<ListProfileWorkOrderPatient>();
                    listExam = new List<ListExamWorkOrderPatient>();
                    listSections = new List<ListSectionViewModel>();

                    if (wExams.id_work_order_profile != null)
                    {
                        // Profile exams live only inside the profile, so the entry's standalone
                        // listExam stays empty for a profile row.
                        List<ListExamWorkOrderPatient> listProfileExam = new List<ListExamWorkOrderPatient>();
                        listProfileExam.Add(new ListExamWorkOrderPatient
                        {
                            id_exam = wExams.id_exam,
                            name = wExams.exam.name,
                            abbreviation = wExams.exam.abbreviation,
                            check_specimen = wExams.check_specimen,
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen = wExams.refused_check_specimen,
                            is_imagnoly = wExams.exam.Section.is_imagenology,
                        });

                        listProfile.Add(new ListProfileWorkOrderPatient
                        {
                            id_work_order_profile = wExams.id_work_order_profile.Value,
                            id_profile = wExams.workOrderProfile.id_profile,
                            name_profile = wExams.workOrderProfile.profile.name,
                            is_urgent = wExams.workOrderProfile.is_urgent,
                            listExam = listProfileExam,
                            name = wExams.workOrderProfile.profile.name
                        });
                    }
                    else
                    {
                        // A row without a profile seeds the entry's standalone exam list instead.
                        listExam.Add(new ListExamWorkOrderPatient
                        {
                            id_exam = wExams.id_exam,
                            name = wExams.exam.name,
                            abbreviation = wExams.exam.abbreviation,
                            check_specimen = wExams.check_specimen,
                            is_urgent = wExams.is_urgent,
                            is_critic = wExams.exam.is_critic,
                            is_maquila = valid_maquila != null ? true : false,
                            branch_maquila = valid_maquila != null ? valid_maquila.BranchDestination.name : "",
                            id_branch_maquila = valid_maquila != null ? valid_maquila.id_branch_destination : null,
                            id_work_order_exam = wExams.id_work_order_exam,
                            refused_check_specimen = wExams.refused_check_specimen,
                            is_imagnoly = wExams.exam.Section.is_imagenology,
                        });
                    }

                    // Seeds the new entry's section list with this exam's section, using the same
                    // case-insensitive comparison as the merge path.
                    if (!listSections.Any(x => x.name_section.ToUpper() == wExams.exam.Section.name.ToUpper()))
                    {
                        listSections.Add(new ListSectionViewModel {
                            name_section = wExams.exam.Section.name
                        });
                    }

                    // Order-level fields come from the first row seen for the pair. An empty nim
                    // becomes null, the admission date is formatted as dd/MM/yyyy from the
                    // creation date, and the branch name falls back to an empty string when the
                    // branch is not found.
                    ListFilterWorkOrderPatient dayFilter = new ListFilterWorkOrderPatient
                    {
                        id_patient = wExams.workOrder.patient.id_patient,
                        nim = wExams.workOrder.nim == "" ? null : wExams.workOrder.nim,
                        admision_date = wExams.workOrder.created_at.Date.ToString("dd/MM/yyyy"),
                        name_patient = wExams.workOrder.patient != null ? $"{wExams.workOrder.patient.name} {wExams.workOrder.patient.paternal_surname} {wExams.workOrder.patient.maternal_surname}" : "",
                        id_brach = id_new_branch,
                        name_branch = valid_branch != null ? valid_branch.name:"",
                        id_work_order = wExams.id_work_order,
                        income_type = wExams.workOrder.IncomeType.name,
                        listExam = listExam,
                        listProfile = listProfile,
                        listSections = listSections,
                        id_status = wExams.workOrder.id_estatus_order,
                        is_micro = wExams.workOrder.is_micro,
                        id_gender = wExams.workOrder.patient.id_gender,
                        created_date = wExams.workOrder.created_at,
                        updated_date = wExams.workOrder.updated_at,
                        id_company = company.id_company,
                        company_name = company.name
                    };
                    // Later rows with the same work order and branch are merged into this entry
                    // through the valid_work_order path.
                    listWorkOrderDay.Add(dayFilter);
                }
            }
            
            // Entries keep the order in which each pair was first met, so the newest work orders
            // come first.
            return listWorkOrderDay;
        }
        /// <summary>
        /// Checks that a work order matches the nim and, unless the type is "NP", also the
        /// password. It then returns the string from MakeResult2.
        /// </summary>
        public async Task<string> DownloadLaboratoryPDF(NimPasswordView model)
        {
            var work_order = new WorkOrder();
            // Only the exact value "NP" skips the password. Any other type, including null, needs
            // both nim and password to match.
            if(model.type == "NP")
            {
               work_order = await _context.WorkOrder
                       .Where(x => x.nim == model.nim)
                       .FirstOrDefaultAsync();
            }
            else
            {
                work_order = await _context.WorkOrder
                         .Where(x => x.nim == model.nim)
                         .Where(x => x.password == model.password)
                         .FirstOrDefaultAsync();
            }

            // No match in either lookup throws KernelNotFoundException without a message.
            if(work_order == null)
            {
                throw new KernelNotFoundException();
            }

            // The matched order is not passed along; the lookup only decides whether generation
            // runs. MakeResult2 receives the nim, ban and is_printed from the model, plus false.
            return await _printresultservice.MakeResult2(model.nim, model.ban, model.is_printed, false);
        }
    }
}
