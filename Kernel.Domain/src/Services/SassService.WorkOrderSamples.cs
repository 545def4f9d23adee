/*
 * Looks up work orders by order number or by patient name and turns their exams into patient and
 * sample collection records. It stores the records in the database and returns them. For each
 * matching order it builds a patient record and one sample entry per exam, covering exams reached
 * through the order's profiles and exams added to the order directly. It also gathers section
 * names along the way. After the loop it inserts the patient record and any sample entries not yet
 * stored. It can then narrow the returned samples to the specimens of one department. The database
 * writes come before that narrowing, so the department filter changes only the response.
 */
using System.Data;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Net.Sockets;
using Kernel.Domain.DTO.Configuration.Sass;
using Kernel.Domain.DTO.Configuration.Companies;

namespace Kernel.Domain.Services
{
    public partial class SassService : ISassService
    {
        public async Task<ResponseViewModel> GetWorkOrder(DataModel model)
        {
            // Reads the maximum length of the search key from configuration. A key longer than
            // this is cut down, so with a setting of 10 the key "ABC1234567XY" becomes
            // "ABC1234567".
            int num_char = Convert.ToInt16(_config["ConfigNim:no_caracteres"]);
            string nim = model.nim;
            if (model.nim.Length > num_char)
            {
                nim = model.nim.Substring(0, num_char);
            }
            List<ListFilterWorkOrder> data = new List<ListFilterWorkOrder>();
            List<ListSectionViewModel> sections = new List<ListSectionViewModel>();
            var paciente = new PatientSampleCollection();
            var samples = new List<PatientSampleCollectionExam>();
            var fecha_actual = DateTime.Now;
            // Matches orders whose number equals the key, or whose full patient name (name,
            // paternal and maternal surname joined by spaces) contains it. Results come newest
            // first. An empty order number is mapped to null.
            var workOrders = await _context.WorkOrder
            .OrderByDescending(wo => wo.created_at)
            .Where(wo => wo.nim == nim ||
                         (wo.patient.name + " " + wo.patient.paternal_surname + " "
                         + wo.patient.maternal_surname).Contains(nim))
            .Include(wo => wo.patient)
            .Include(wo => wo.branch)
            .Include(wo => wo.IncomeType)
            .Select(w => new ListFilterWorkOrder
            {
                id_patient = w.patient.id_patient,
                id_gender = (int)w.patient.id_gender,
                nim = w.nim == "" ? null : w.nim,
                admision_date = w.created_at.Date.ToString("dd/MM/yyyy"),
                name_patient = w.patient.name + " " + w.patient.paternal_surname + " " + w.patient.maternal_surname,
                name = w.patient.name,
                surnames = w.patient.paternal_surname + " " + w.patient.maternal_surname,
                observations_sample = w.observations_sample,
                id_brach = w.id_branch,
                id_work_order = w.id_work_order,
                income_type = w.IncomeType.name,
                id_company = w.id_company,
                Date = w.created_at
            })
            .ToListAsync();

            // Each work order is processed in turn and adds to the shared `samples` and `sections`
            // lists. Any number of orders can match a name search.
            foreach (var item in workOrders)
            {
                // `nameSection` and `is_maquila` are reset for every order, but `nameSection` is
                // not reset between exams of the same order.
                var workOrder = item;
                var nameSection = "";
                var is_maquila = false;

                if (workOrder.id_company != null)
                {
                    // If several company rows come back, the last one decides `is_maquila`. If
                    // none come back, it stays false.
                    var listCompanies = await _context.Company.Where(c => c.id_company == workOrder.id_company).Select(c =>
                    new CompanyViewModel
                    {
                        id_company = c.id_company,
                        is_maquila = c.is_maquila
                    }).ToListAsync();
                    foreach (var itemDep in listCompanies)
                    {
                        is_maquila = itemDep.is_maquila;
                    }
                }

                // Builds the patient record for this order with fixed origin code and zero sample
                // identifiers. The start time is the same timestamp for every record made by this
                // call.
                var pacienteSample = new PatientSampleCollection
                {
                    id_external = workOrder.id_work_order,
                    code_origin = "CORALVIEW",
                    is_maquila = is_maquila,
                    id_sample_random = 0,
                    id_sample_consecutive = 0,
                    id_sample = 0,
                    id_patient = workOrder.id_patient,
                    id_gender = workOrder.id_gender,
                    nim = workOrder.nim,
                    observations_sample = workOrder.observations_sample,
                    name = workOrder.name,
                    surnames = workOrder.surnames,
                    date_register = Convert.ToDateTime(workOrder.Date),
                    init_global_time = fecha_actual,
                    end_global_time = null,
                };
                // `paciente` is overwritten on each pass. After the loop it holds the record of
                // the last order in the list, which is the oldest match because of the descending
                // date sort. With no matches it stays the empty instance created at the top.
                paciente = pacienteSample;
                // Copies the id into a local so the query below uses a plain value.
                int id_workOrder = workOrder.id_work_order;

                //Se agrega la validacion para que obtenga los listados de examenes
                workOrder.listProfile = await _context.WorkOrderProfile
                .OrderBy(p => p.id_profile)
                .Where(p => p.id_work_order == id_workOrder)
                .Include(p => p.profile)
                .Select(p => new ListProfileWorkOrder
                {
                    id_work_order_profile = p.id_work_order_profile,
                    id_profile = p.profile.id_profile,
                    name_profile = p.profile.name,
                })
                .ToListAsync();


                //Agregar los examenes
                if (workOrder != null)
                {
                    // For each profile on the order, the exams come from the profile's own
                    // definition in ProfileExams, not from the order's exam rows.
                    foreach (var profileWork in workOrder.listProfile)
                    {
                        var listaExam = await _context.ProfileExams
                       .Where(pe => pe.id_profile == profileWork.id_profile)
                       .Include(pe => pe.Exam)
                       .ThenInclude(x => x.Specimen)
                       .Select(pe => new ListExamWorkOrder()
                       {
                           id_exam = pe.id_exam,
                           name = pe.Exam.name,
                           abbreviation = pe.Exam.abbreviation,
                           name_specimen = pe.Exam.Specimen.name
                       })
                       .ToListAsync();
                        // Attaching the exams to the profile lets the section pass further down
                        // reuse them without querying ProfileExams again.
                        profileWork.listExam = listaExam;
                        if (listaExam != null)
                        {
                            foreach (var exp in listaExam)
                            {
                                // Finds this order's exam row for the same exam and profile so its
                                // specimen check flag can be copied. When there is no such row,
                                // the flag keeps its default.
                                var check_specimen = await _context.WorkOrderExam
                                 .Include(x => x.exam)
                                 .Where(x => x.id_exam == exp.id_exam
                                 && x.id_work_order_profile == profileWork.id_work_order_profile).FirstOrDefaultAsync();
                                if (check_specimen != null)
                                {
                                    exp.check_specimen = check_specimen.check_specimen;
                                }

                                // Takes the section name of the exam, with the last row winning.
                                // An exam that yields no row keeps the section name of the
                                // previous exam in this order.
                                var listSections = await _context.Exams
                                .Where(e => e.id_exam == exp.id_exam)
                               .Include(e => e.Section)
                               .Select(e => new ListSectionViewModel()
                               {
                                   name_section = e.Section.name
                               }).ToListAsync();
                                foreach (var rowSection in listSections)
                                {
                                    nameSection = rowSection.name_section;
                                }

                                // Every sample uses the order's own number as both order number
                                // and barcode.
                                var sample = new PatientSampleCollectionExam()
                                {
                                    nim = workOrder.nim,
                                    id_sample_type = 1,
                                    id_exam = exp.id_exam,
                                    sticker_barcode = workOrder.nim,
                                    name_section = nameSection,
                                    name_exam = exp.name,
                                    abbreviation = exp.abbreviation,
                                    name_type_sample = exp.name_specimen,
                                    abbrev = exp.abbreviation,
                                    status = "1",
                                    init_time = fecha_actual,
                                    end_time = null,
                                    minutes = null
                                };
                                // Samples from profiles are added before the directly added exams,
                                // so the list follows order, then profile, then exam.
                                samples.Add(sample);
                            }
                        }

                    }
                }

                // Directly added exams are the order's exam rows with no profile link. They are
                // sorted by exam name, and the section name is blank when the exam has none.
                workOrder.listExam = await _context.WorkOrderExam
               .OrderBy(e => e.exam.name)
               .Include(e => e.exam)
               .ThenInclude(x => x.Specimen)
               .Include(e => e.exam).ThenInclude(e => e.Section)
               .Where(e => e.id_work_order == id_workOrder &&
               e.id_work_order_profile == null)
               .Select(e => new ListExamWorkOrder
               {
                   id_exam = e.exam.id_exam,
                   name = e.exam.name,
                   abbreviation = e.exam.abbreviation,
                   check_specimen = e.check_specimen,
                   name_specimen = e.exam.Specimen.name,
                   name_section = e.exam.Section != null ? e.exam.Section.name : ""
               })
               .ToListAsync();

                if (workOrder.listExam != null)
                {
                    foreach (var exp in workOrder.listExam)
                    {
                        // Same sample shape as for profile exams. Here the section name comes from
                        // the query above instead of a separate lookup.
                        var sample = new PatientSampleCollectionExam()
                        {
                            nim = workOrder.nim,
                            id_sample_type = 1,
                            id_exam = exp.id_exam,
                            sticker_barcode = workOrder.nim,
                            name_section = exp.name_section,
                            name_exam = exp.name,
                            abbreviation = exp.abbreviation,
                            name_type_sample = exp.name_specimen,
                            abbrev = exp.abbreviation,
                            status = "1",
                            init_time = fecha_actual,
                            end_time = null,
                            minutes = null
                        };
                        samples.Add(sample);
                    }
                }

                if (workOrder != null)
                {
                    data.Add(workOrder);
                }

                // Gathers distinct section names from the profile exams into `sections`, comparing
                // them case-insensitively with null treated as empty. For example, "Hematologia"
                // followed by "HEMATOLOGIA" keeps only the first spelling.
                if (workOrder.listProfile != null)
                {
                    foreach (var profileWork in workOrder.listProfile)
                    {
                        if (profileWork.listExam != null)
                        {
                            foreach (var exp in profileWork.listExam)
                            {
                                int idExam = exp.id_exam;
                                var listSections = await _context.Exams
                               .Where(e => e.id_exam == idExam)
                              .Include(e => e.Section)
                              .Select(e => new ListSectionViewModel()
                              {
                                  name_section = e.Section.name
                              }).ToListAsync();
                                if (listSections != null)
                                {
                                    foreach (var section in listSections)
                                    {
                                        if (sections.Any(s => (s.name_section ?? "").ToUpper() == (section.name_section ?? "").ToUpper()) == false)
                                        {
                                            sections.Add(new ListSectionViewModel
                                            {
                                                name_section = section.name_section
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Repeats the distinct section gathering for the directly added exams, using the
                // same `sections` list shared across all orders.
                if (workOrder.listExam != null)
                {
                    foreach (var exp in workOrder.listExam)
                    {
                        int id_exam = exp.id_exam;
                        var listSections = await _context.Exams
                       .Where(e => e.id_exam == id_exam)
                      .Include(e => e.Section)
                      .Select(e => new ListSectionViewModel()
                      {
                          name_section = e.Section.name
                      }).ToListAsync();
                        foreach (var section in listSections)
                        {
                            if (sections.Any(s => (s.name_section ?? "").ToUpper() == (section.name_section ?? "").ToUpper()) == false)
                            {
                                sections.Add(new ListSectionViewModel
                                {
                                    name_section = section.name_section
                                });
                            }
                        }

                    }

                    // Every order gets a reference to the same shared list. Later orders' sections
                    // therefore also show up on earlier orders.
                    workOrder.listSections = sections;
                }
            }


            //Se valida que no exista el numero de orden para insertarlas.
            try
            {
                // The patient record is saved only when no record with this order number exists
                // yet, which makes repeated calls idempotent for the patient. Any failure here is
                // passed to the caller and stops the tests from saving.
                var recordExist = await _context.PatientSampleCollections.Where(x => x.nim == paciente.nim).FirstOrDefaultAsync();

                if (recordExist == null)
                {
                    //Se inserta el paciente
                    _context.PatientSampleCollections.Add(paciente);
                    // Saving right away gives the patient row its database state before the sample
                    // rows are written in the next block.
                    await _context.SaveChangesAsync();
                }

            }
            catch (Exception exp) { throw; }



            try
            {
                // Each test is saved on its own, keyed by order number plus exam. A duplicate exam
                // within the batch is skipped once the first is stored. The first failure ends the
                // loop, leaves later tests unsaved and is passed to the caller.
                foreach (var item in samples)
                {
                    var recordExist = await _context.PatientSampleCollectionExams.Where(x => x.nim == item.nim
                    && x.id_exam == item.id_exam).FirstOrDefaultAsync();

                    if (recordExist == null)
                    {
                        _context.PatientSampleCollectionExams.Add(item);
                        // Saving inside the loop is what lets the existence check see exams stored
                        // earlier in the same batch.
                        await _context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception exp) { throw; }

            try
            {
                var examsRemove = new List<PatientSampleCollectionExam>();

                // Department filtering applies only for a positive department id. Zero or a
                // negative value returns every sample.
                if (model.id_departament > 0)
                {
                    // Loads the specimens linked to the department along with their names, for
                    // comparison with each sample's specimen name.
                    var specimensDeparment = await _context.DepartamentSpecimens
                   .Include(x => x.Specimen)
                   .Where(x => x.id_departament == model.id_departament)
                   .ToListAsync();
                    foreach (var wa in samples)
                    {
                        // Names are trimmed on both sides before comparing. A sample whose
                        // specimen name is blank after trimming is never removed.
                        string specimen_name = wa.name_type_sample.TrimEnd().TrimStart();
                        if (specimen_name != "")
                        {
                            // A sample is marked for removal when no department specimen has the
                            // same trimmed name. The comparison is case-sensitive.
                            if (specimensDeparment.Where(x => x.Specimen.name.TrimEnd().TrimStart() == specimen_name).FirstOrDefault() == null)
                            {
                                examsRemove.Add(wa);
                            }
                        }
                    }
                }


                // Removal happens in a second loop because removing from `samples` while
                // enumerating it would throw. Any exception in this block is swallowed. If it
                // happens while marking, nothing is removed and all samples are returned.
                foreach (var item in examsRemove)
                {
                    samples.Remove(item);
                }
            }
            catch (Exception exp) { }

            // The response carries the samples left after filtering and the patient record kept
            // from the last order processed.
            var responseWorkOrder = new ResponseViewModel
            {
                lista_pruebas = samples,
                paciente = paciente
            };

            return responseWorkOrder;
        }


    }
}
