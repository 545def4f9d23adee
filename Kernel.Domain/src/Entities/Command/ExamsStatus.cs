namespace Kernel.Entities.Command
{
    /// <summary>
    /// Text status of an ordered exam (WorkOrderExam.id_exam_status).
    /// </summary>
    public static class ExamsStatus
    {
        public const string Completed = "Completed";
        public const string PartialCompleted = "PartialCompleted";
        public const string Delete = "Delete";
    }
}
