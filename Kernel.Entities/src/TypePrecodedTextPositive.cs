using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>Positive result of a precoded text type, with its alert texts by price (ExamService.MobileCapture GetAlertByAnalytes).</summary>
    public class TypePrecodedTextPositive
    {
        public int id_type_precoded_text_positive { get; set; }
        public int id_type_precoded_text { get; set; }
        public int? id_print_interpretative_data { get; set; }

        [ForeignKey("id_type_precoded_text")] public TypePrecodedText? TypePrecodedText { get; set; }
        /// <summary>
        /// ForeignKey here names the key on the alert-text rows, so they join through their
        /// id_type_precoded_text_positive.
        /// </summary>
        [ForeignKey("id_type_precoded_text_positive")] public List<TypePrecodedTextPositiveAlertText>? TypePrecodedTextPositiveAlertText { get; set; }
    }

    public class TypePrecodedTextPositiveAlertText
    {
        public int id_type_precoded_text_positive_alert_text { get; set; }
        public int id_type_precoded_text_positive { get; set; }
        /// <summary>
        /// Nullable, so an alert text may carry no price id.
        /// </summary>
        public int? id_price { get; set; }
        public string? alert_text { get; set; }
    }
}
