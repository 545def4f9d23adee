/*
 * Collects, for one branch and one day, the exams whose specimens are marked as checked, limited
 * to work orders whose number ends in a four-digit value inside a requested range.
 * GetWorkOrdersFromRangeNim2 loads the day's orders with their branch, income type, patient, exams
 * and analytes in one query. It then filters in memory by number, specimen flag and section. Each
 * surviving exam becomes one ExamSpecimenCheck carrying patient, order and printable analyte
 * details.
 */
using Kernel.Domain.Constants;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;
using static System.Net.Mime.MediaTypeNames;
namespace Kernel.Domain.Services
{
    public partial class WorkOrderService :IWorkOrderService
    {
    
        /// <summary>
        /// Returns an empty list when no order matches; results follow the query's newest-first
        /// order and, within an order, the order of its exams.
        /// </summary>
        public async Task<List<ExamSpecimenCheck>> GetWorkOrdersFromRangeNim2(Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderDay.DataFromRangeNim model)
        {
            List<ExamSpecimenCheck> lista_examenes = new List<ExamSpecimenCheck>();
            int inicio = model.init_range_nim;
            int final = model.end_range_nim;
            // Only the calendar day of created_at is compared, so any time on
            // model.date_range_nim's date matches; analytes are loaded here because the loop reads
            // them without further queries.
            List<WorkOrder> lp = await _context.WorkOrder
                .Include(x => x.branch)
                .Include(x => x.IncomeType)
                .Include(x => x.patient)
                .ThenInclude(x => x.Gender)
                .Include(x => x.WorkOrderExams)
                .ThenInclude(x => x.exam)
                .Include(x => x.WorkOrderExams)
                .ThenInclude(x => x.exam)
                .Include(x => x.WorkOrderExams)
                .ThenInclude(x => x.exam)
                .ThenInclude(x => x.Analytes)
                .ThenInclude(x => x.AnalyteReference)
                .Where(x => x.created_at.Date == model.date_range_nim.Date && x.id_branch == model.branch_range_nim)
                .OrderByDescending(x=>x.created_at)
                .ToListAsync();
            List<ListBranches> lista_branches = new List<ListBranches>();
            int id_exam = 0;
            foreach (var item in lp)
            {
                int longitud_nim = item.nim.Length;
                
                // The range check uses only the last four characters as a number, so a nim ending
                // in 0042 gives 42. A nim shorter than four characters makes Substring throw, and
                // non-digit characters make Convert.ToInt32 throw.
                int nim_integer = Convert.ToInt32(item.nim.Substring((longitud_nim-4), 4));
                // Taken together, both tests keep numbers from inicio to final inclusive when
                // inicio <= final. When inicio is greater, no order passes.
                if ((nim_integer >= inicio && nim_integer < final)
                    || (nim_integer <= final && nim_integer >= inicio))
                {
                    if(item.WorkOrderExams.Count > 0)
                    {
                        foreach (var woe in item.WorkOrderExams)
                        {
                            if (woe.check_specimen)
                            {
                                // An exam passes only if its section appears in
                                // model.list_sections, so an empty list excludes every exam.
                                if (model.list_sections.Find(x => x.id_section == woe.exam.id_section) != null)
                                {
                                    if ((id_exam == 0) || (id_exam > 0 && woe.id_exam == id_exam))
                                    {
                                        ExamSpecimenCheck es = new ExamSpecimenCheck();
                                        es.name_exam = woe.exam.name;
                                        es.code_exam = woe.exam.code;
                                        es.abbreviation_exam = woe.exam.abbreviation;
                                        es.type_exam = woe.exam.is_simple;
                                        es.name_patient = item.patient.name + " " + item.patient.paternal_surname + " " + item.patient.maternal_surname;
                                        // Subtracting the birthday's ticks from today leaves a
                                        // span read as a date counted from year 1, so Year - 1 is
                                        // the number of whole years lived: 33 years and 10 months
                                        // falls in year 34, giving 33.
                                        es.age = (DateTime.Today.AddTicks(-item.patient.birthday.Ticks).Year - 1);
                                        es.gender = item.patient.Gender.name;
                                        // hh and tt give a 12-hour time with an AM/PM marker taken
                                        // from the current culture.
                                        es.date = item.created_at.ToString("dd/MM/yyyy hh:mm tt");
                                        es.nim = item.nim;
                                        es.income_type = item.IncomeType.name;
                                        es.observations = item.observations;
                                        es.name_branch = item.branch.name;
                                        // es is added before its analyte list is set; the later
                                        // assignment still reaches the same object held in the
                                        // list.
                                        lista_examenes.Add(es);
                                        //analytes
                                        var list_analytes = new List<AnalyteFromExam>();
                                        if (woe.exam.Analytes.Count > 0)
                                        {
                                            // Only analytes flagged print are copied, in ascending
                                            // position_print, so the list follows print order.
                                            foreach (var analyte in woe.exam.Analytes.Where(x => x.print).OrderBy(x => x.position_print))
                                            {
                                                AnalyteFromExam element = new AnalyteFromExam();
                                                element.id_analyte = analyte.id_analyte;
                                                element.code = analyte.code_alt;
                                                element.print_bold_font = analyte.print_bold_font;
                                                element.print_format_transform = analyte.print_format_transform;
                                                element.print_italics_font = analyte.print_italics_font;
                                                element.print_underlined_font = analyte.print_underlined_font;
                                                list_analytes.Add(element);
                                            }
                                        }
                                        es.list_analytes = list_analytes;

                                    }
                                }
                            }

                        }
                    }
                }
            }

            return lista_examenes;
        }
    }
}
