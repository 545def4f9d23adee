/*
 * Combines a WorkOrderPrintResultCaptureView with its exams, in both dictionary and list form, and
 * a list of HistoryMedicalResult entries that share that dictionary-and-list shape.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class MedicalResultsView
    {
         public WorkOrderPrintResultCaptureView WorkOrderPrintResultCaptureView { get; set; }
         public Dictionary<int, ExamCapturePrint> lista { get; set; }
         public List<ExamCapturePrint> lista_examenes { get; set; }
         public List<HistoryMedicalResult> histories { get; set; }
    }
}
