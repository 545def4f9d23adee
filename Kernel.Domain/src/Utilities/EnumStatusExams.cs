namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Exam status ids (WorkOrderExam.id_estatus_exam); 20 is the cancelled exam.
    /// </summary>
    public enum EnumStatusExams
    {
        cancelado = 20
    }
}
