namespace Kernel.Domain.DTO.Configuration.Results
{
    /// <summary>
    /// Conditional of an analyte of an exam; the analyte list starts with none.
    /// </summary>
    public class AnalyteConditionalsViewModel
    {
    }
}
