/*
 * Pairs a nim and a date string with exams held both as an int-keyed dictionary of
 * ExamCapturePrint and as a plain list.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class HistoryMedicalResult
    {
        public string nim { get; set; }
        public string date { get; set; }
        public Dictionary<int, ExamCapturePrint> lista { get; set; }
        public List<ExamCapturePrint> lista_examenes { get; set; }
    }
}
