/*
 * Gathers per-exam data for a specimen check: exam codes and names, transport code, a date kept as
 * text, patient details, income type, observations and branch, plus the exam's analytes and nested
 * lists of profiles, exams and sections.
 */
#nullable disable
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ExamSpecimenCheck
    {
        public bool type_exam { get; set; }
        public string code_exam { get; set; }
        public string abbreviation_exam { get; set; }
        public string name_exam { get; set; }
        public string code_transport { get; set; }
        public string date { get; set; }
        public string name_patient { get; set; }
        public int age { get; set; }
        public string gender { get; set; }
        public string nim { get; set; }
        public string income_type { get; set; }
        public string observations { get; set; }
        public string name_branch { get; set; }
        public List<AnalyteFromExam> list_analytes { get; set; }

        public List<ListProfileWorkOrder> listProfile { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
        public List<ListSectionViewModel> listSections { get; set; }
    }
}
