namespace Kernel.Entities.Command
{
    /// <summary>
    /// Result text of an antibiotic on an antibiogram (WorkOrderExamAntibiotic.result).
    /// </summary>
    public static class ResultPositiveNegative
    {
        public const string Positive = "Positive";
        public const string Intermediate = "Intermediate";
    }
}
