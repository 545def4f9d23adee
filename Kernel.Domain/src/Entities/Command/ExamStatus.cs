namespace Kernel.Entities.Command
{
    /// <summary>
    /// Status id of a result row (WorkOrderExamResult.id_status); 20 is the cancelled status
    /// throughout the program.
    /// </summary>
    public static class ExamStatus
    {
        public const int Delete = 20;
    }
}
