using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>An analyte's link to a profile, with its alert texts by price (ExamService.MobileCapture GetAlertByAnalytes).</summary>
    public class ProfileAnalyte
    {
        public int id_profile_analyte { get; set; }
        [ForeignKey("id_profile_analyte")] public List<ProfileAnalyteAlertText>? ProfileAnalyteAlertText { get; set; }
    }

    public class ProfileAnalyteAlertText
    {
        public int id_profile_analyte_alert_text { get; set; }
        public int id_profile_analyte { get; set; }
        public int? id_price { get; set; }
        public string? alert_text { get; set; }
    }
}
