/*
 * Points an analyte of a work order exam to an age and gender range, a number alert and optional
 * text alert ids.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class UpdateHistoricInAnalyte
    {
        public int id_work_order_exam { get; set; }
        public int id_analyte { get; set; }
        public int id_analyte_age_gender_range { get; set; }
        public int id_analyte_number_alert { get; set; }
        public List<int>? ids_analyte_text_alert { get; set; }
    }
}
