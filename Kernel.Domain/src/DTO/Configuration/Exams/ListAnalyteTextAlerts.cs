/*
 * An analyte text alert given by id and text.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListAnalyteTextAlerts
    {
        public int id_analyte_text_alert { get; set; }
        public string text_alert { get; set; }
    }
}
