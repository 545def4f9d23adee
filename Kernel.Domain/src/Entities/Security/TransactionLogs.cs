namespace Kernel.Entities.Security
{
    /// <summary>
    /// Status ids written to an exam's log when its results are printed: 7 for a print and 8 for
    /// a return to the work sheet (UpdateLogs turns both into 9).
    /// </summary>
    public enum TransactionLogs
    {
        PrintPreview = 7,
        RegreseToWorkSheet = 8
    }
}
