namespace Kernel.Entities.Configuration
{
    /// <summary>Alert text of a numeric analyte's range under one price (ExamService.MobileCapture GetAlertByAnalytes).</summary>
    public class AnalyteRangeAlertText
    {
        public int id_analyte_range_alert_text { get; set; }
        public int id_analyte_range { get; set; }
        public int? id_price { get; set; }
        public string? alert_text { get; set; }
    }
}
