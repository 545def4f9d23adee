namespace Kernel.Entities.Security
{
    /// <summary>
    /// Marks a log entry written when a work sheet is generated. No status row of the code uses
    /// this id for anything else.
    /// </summary>
    public enum WorkOrderExamStatus
    {
        WORKSHEET_GENERATED = 18
    }
}
