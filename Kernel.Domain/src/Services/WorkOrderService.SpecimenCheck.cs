/*
 * Records specimen checks on the exams of a work order and builds a list of checked exams with
 * patient, order and printable analyte details. CheckSpecimenFromWorkOrder writes check_specimen
 * and check_specimen_date onto WorkOrderExam rows through the shared _context.
 * GetExamsCheckSpecimenList later returns only rows whose check_specimen is true, so the flag set
 * by the first method decides what the second returns. GetExamsCheckSpecimen unpacks a
 * WorkSheetDayViewModel into the list method's parameters. Orders are fetched either by a text
 * search on nim and patient name or by a creation-date range, then filtered in memory by NIM
 * suffix range, branch, section and exam.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        /// <summary>
        /// For every entry in model.list_specimens, copies its check_specimen value onto each
        /// WorkOrderExam of the order whose exam uses that specimen, then returns a fixed string.
        /// Exams whose specimen is not listed keep their current flag and date.
        /// </summary>
        public async Task<string> CheckSpecimenFromWorkOrder(WorkOrderCheckSpecimenViewModel model)
        {
            List<WorkOrderExam> exams = new List<WorkOrderExam>();
            // The order must exist, because its id_patient and id_branch are read on the next two
            // lines; a missing order raises NullReferenceException there.
            WorkOrder workOrder = await _context.WorkOrder.FirstOrDefaultAsync(x => x.id_work_order == model.id_work_order);
            Patient patient = await _context.Patients.Include(x => x.Gender).Where(x => x.id_patient == workOrder.id_patient).FirstOrDefaultAsync();
            Branch branch = await _context.Branch.Where(x => x.id_branch == workOrder.id_branch).FirstOrDefaultAsync();
            // Taken once before the loop so every exam touched by this call gets the same
            // check_specimen_date, however many specimens are listed.
            DateTime fecha = DateTime.Now;
            // If the same id_specimen appears twice, both entries update the same rows and the
            // later entry's flag is the one left saved.
            foreach (var item in model.list_specimens)
            {
                // Each specimen entry sets the flag on the exams of the order taken with that
                // specimen.
                List<WorkOrderExam> woe = await _context.WorkOrderExam.Include(x => x.exam).Include(x => x.exam).ThenInclude(x => x.Section).Where(x => x.id_work_order == model.id_work_order && x.exam.id_specimen == item.id_specimen).ToListAsync();
                if (woe != null)
                {
                    foreach (var p in woe)
                    {
                        p.check_specimen = item.check_specimen;
                        p.check_specimen_date = fecha;
                        exams.Add(p);
                    }
                    // Saving inside the loop commits each specimen's updates separately, so if a
                    // later save fails, the specimens already processed stay recorded.
                    await _context.SaveChangesAsync();
                }
            }

            return "exito";
        }

        /// <summary>
        /// Returns one row per exam that is flagged as specimen-checked and not canceled, for
        /// orders picked by nim search or by date range. An id_exam of 0 means any exam, and a null
        /// list_branches means any branch. list_sections must be given, since an exam passes only
        /// when its section is in it.
        /// </summary>
        public async Task<List<ExamSpecimenCheck>> GetExamsCheckSpecimenList(DateTime date, DateTime date2, int id_section, int init_range_nim, int end_range_nim, List<ListSectionsWorkSheetDay> list_sections, int id_exam, List<ListBranches> list_branches = null, string nim = "")
        {
            List<WorkOrder> orders = new List<WorkOrder>();
            // A non-empty search text replaces the date range, so date and date2 are not applied
            // on this path. The trimmed text is matched as a substring of nim, or of the name,
            // paternal and maternal surname joined by single spaces, where only the maternal
            // surname is upper-cased.
            if (nim != null && nim.Length > 0)
            {
                orders = await _context.WorkOrder.Include(x => x.branch)
                    .Include(x => x.IncomeType).Include(x => x.patient).ThenInclude(x => x.Gender)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam).ThenInclude(x => x.Analytes)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam).ThenInclude(x => x.Analytes).ThenInclude(x => x.AnalyteReference)
                    .Where(x => x.nim.Contains(nim.Trim()) || (x.patient.name.Trim() + " " + x.patient.paternal_surname.Trim() + " " + x.patient.maternal_surname.Trim().ToUpper()).Trim().Contains(nim.Trim()))
                    .ToListAsync();
            }
            else
            {
                // Compares calendar dates only, so both ends are whole inclusive days; when date
                // equals date2, the orders created on that one day are returned.
                orders = await _context.WorkOrder.Include(x => x.branch)
                    .Include(x => x.IncomeType).Include(x => x.patient).ThenInclude(x => x.Gender)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam).ThenInclude(x => x.Analytes)
                    .Include(x => x.WorkOrderExams).ThenInclude(x => x.exam).ThenInclude(x => x.Analytes).ThenInclude(x => x.AnalyteReference)
                    .Where(x => x.created_at.Date >= date.Date && x.created_at.Date <= date2.Date)
                    .ToListAsync();
            }

            int nim_1 = init_range_nim;
            int nim_2 = end_range_nim;

            List<ExamSpecimenCheck> response = new List<ExamSpecimenCheck>();
            // Either bound at its sentinel value (start 0 or end 1) turns the NIM range filter
            // off, and every fetched order is considered. Otherwise the second branch runs the
            // same filtering and mapping on orders in range.
            if (nim_1 == 0 || nim_2 == 1)
            {
                foreach (var item in orders)
                {
                    bool pass = false;
                    // A null branch list accepts every branch, while an empty list accepts none
                    // because no id_branch can be found in it.
                    if (list_branches != null)
                    {
                        var find_wo = list_branches.Where(x => x.id_branch == item.id_branch).FirstOrDefault();
                        if (find_wo != null)
                        {
                            pass = true;
                        }
                    }
                    else
                    {
                        pass = true;
                    }

                    if (pass && item.WorkOrderExams.Count > 0)
                    {
                        foreach (var woe in item.WorkOrderExams)
                        {
                            // Only exams that are not canceled and were already marked by
                            // CheckSpecimenFromWorkOrder become rows.
                            if (!woe.is_canceled && woe.check_specimen)
                            {
                                var find_section = list_sections.Find(x => x.id_section == woe.exam.id_section);
                                if (find_section != null)
                                {
                                    // 0 acts as "all exams" and a positive id keeps only that
                                    // exam; a negative id matches nothing, since neither clause
                                    // holds.
                                    if (id_exam == 0 || (id_exam > 0 && woe.id_exam == id_exam))
                                    {
                                        ExamSpecimenCheck es = new ExamSpecimenCheck();
                                        es.name_exam = woe.exam.name;
                                        es.code_exam = woe.exam.code;
                                        es.abbreviation_exam = woe.exam.abbreviation;
                                        es.type_exam = woe.exam.is_simple;
                                        // Name parts are joined untrimmed here, unlike in the
                                        // search predicate, so any stored spaces appear in the
                                        // output.
                                        es.name_patient = item.patient.name + " " + item.patient.paternal_surname + " " + item.patient.maternal_surname;
                                        DateTime born = item.patient.birthday;
                                        DateTime hoy = DateTime.Today;
                                        // Subtracting the birthday's ticks from today gives the
                                        // elapsed time as a DateTime counted from year 1, so Year
                                        // - 1 is the number of whole years lived. For someone
                                        // whose thirtieth birthday is tomorrow, the span is just
                                        // under 30 years, it lands in year 30, and the age is 29.
                                        // A birthday later than today gives negative ticks and
                                        // AddTicks throws ArgumentOutOfRangeException.
                                        int age = hoy.AddTicks(-born.Ticks).Year - 1;
                                        es.age = age;
                                        es.gender = item.patient.Gender.name;
                                        // Uses a 12-hour clock with the current culture's AM/PM
                                        // designator.
                                        es.date = item.created_at.ToString("dd/MM/yyyy hh:mm tt");
                                        es.nim = item.nim;
                                        es.income_type = item.IncomeType.name;
                                        es.observations = item.observations;
                                        es.name_branch = item.branch.name;
                                        // The row is added before its analytes are filled in;
                                        // list_analytes is assigned later to the same object, so
                                        // the entry in response still receives it.
                                        response.Add(es);
                                        List<AnalyteFromExam> analytes = new List<AnalyteFromExam>();
                                        if (woe.exam.Analytes.Count > 0)
                                        {
                                            // Keeps only analytes marked for printing, ordered by
                                            // their print position.
                                            foreach (var analyte in woe.exam.Analytes.Where(x => x.print == true).OrderBy(x => x.position_print))
                                            {
                                                // The type comes from id_type_analyte_alt when it is
                                                // set, otherwise from id_type_analyte, or 0 when
                                                // both are null; the code is taken from code_alt.
                                                var p = new AnalyteFromExam()
                                                {
                                                    id_analyte = analyte.id_analyte,
                                                    id_type_analyte = analyte.id_type_analyte_alt ?? analyte.id_type_analyte.GetValueOrDefault(),
                                                    code = analyte.code_alt,
                                                    print_bold_font = analyte.print_bold_font,
                                                    print_format_transform = analyte.print_format_transform,
                                                    print_italics_font = analyte.print_italics_font,
                                                    print_underlined_font = analyte.print_underlined_font,
                                                };
                                                analytes.Add(p);
                                            }
                                        }
                                        es.list_analytes = analytes;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var item in orders)
                {
                    int n = item.nim.Length;
                    // The last four characters of nim are parsed as the number compared with the
                    // range; for example, a nim ending in 0042 gives 42. A nim shorter than four
                    // characters makes Substring throw, and non-numeric characters make
                    // Convert.ToInt32 throw FormatException.
                    int nim_number = Convert.ToInt32(item.nim.Substring(n - 4, 4));
                    // The two clauses together accept start through end inclusive when start is
                    // below end; for example, start 5 and end 8 accepts 5, 6, 7 and 8. When the
                    // bounds are equal only that number passes; when reversed, no order passes.
                    if ((nim_number >= nim_1 && nim_number <= nim_2) || (nim_number <= nim_2 && nim_number > nim_1))
                    {
                        // From here, each order in range is filtered and mapped exactly as in the
                        // unrestricted branch above.
                        bool pass = false;
                        if (list_branches != null)
                        {
                            var find_wo = list_branches.Where(x => x.id_branch == item.id_branch).FirstOrDefault();
                            if (find_wo != null)
                            {
                                pass = true;
                            }
                        }
                        else
                        {
                            pass = true;
                        }

                        if (pass && item.WorkOrderExams.Count > 0)
                        {
                            foreach (var woe in item.WorkOrderExams)
                            {
                                if (!woe.is_canceled && woe.check_specimen)
                                {
                                    var find_section = list_sections.Find(x => x.id_section == woe.exam.id_section);
                                    if (find_section != null)
                                    {
                                        if (id_exam == 0 || (id_exam > 0 && woe.id_exam == id_exam))
                                        {
                                            ExamSpecimenCheck es = new ExamSpecimenCheck();
                                            es.name_exam = woe.exam.name;
                                            es.code_exam = woe.exam.code;
                                            es.abbreviation_exam = woe.exam.abbreviation;
                                            es.type_exam = woe.exam.is_simple;
                                            es.name_patient = item.patient.name + " " + item.patient.paternal_surname + " " + item.patient.maternal_surname;
                                            DateTime born = item.patient.birthday;
                                            DateTime hoy = DateTime.Today;
                                            // Same whole-years age calculation as in the
                                            // unrestricted branch, with the same exception for a
                                            // future birthday.
                                            int age = hoy.AddTicks(-born.Ticks).Year - 1;
                                            es.age = age;
                                            es.gender = item.patient.Gender.name;
                                            es.date = item.created_at.ToString("dd/MM/yyyy hh:mm tt");
                                            es.nim = item.nim;
                                            es.income_type = item.IncomeType.name;
                                            es.observations = item.observations;
                                            es.name_branch = item.branch.name;
                                            response.Add(es);
                                            List<AnalyteFromExam> analytes = new List<AnalyteFromExam>();
                                            if (woe.exam.Analytes.Count > 0)
                                            {
                                                foreach (var analyte in woe.exam.Analytes.Where(x => x.print == true).OrderBy(x => x.position_print))
                                                {
                                                    var p = new AnalyteFromExam()
                                                    {
                                                        id_analyte = analyte.id_analyte,
                                                        id_type_analyte = analyte.id_type_analyte_alt ?? analyte.id_type_analyte.GetValueOrDefault(),
                                                        code = analyte.code_alt,
                                                        print_bold_font = analyte.print_bold_font,
                                                        print_format_transform = analyte.print_format_transform,
                                                        print_italics_font = analyte.print_italics_font,
                                                        print_underlined_font = analyte.print_underlined_font,
                                                    };
                                                    analytes.Add(p);
                                                }
                                            }
                                            es.list_analytes = analytes;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Rows follow the order of the fetched orders and of each order's exams; no sorting is
            // applied.
            return response;
        }

        public async Task<List<ExamSpecimenCheck>> GetExamsCheckSpecimen(WorkSheetDayViewModel model)
        {
            // Passes the view model's fields straight through, including nim, so a search text in
            // the model overrides its date range.
            return await GetExamsCheckSpecimenList(model.date, model.date2, model.id_section, model.init_range_nim, model.end_range_nim, model.list_sections, model.id_exam, model.list_branches, model.nim);
        }
    }
}
