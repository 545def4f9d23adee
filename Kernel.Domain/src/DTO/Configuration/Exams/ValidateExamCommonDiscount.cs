/*
 * A common discount on an exam with an auto redeem flag, a float percentage and validity dates
 * held as strings.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ValidateExamCommonDiscount
    {
        public int id_common_discount { get; set; }
        public bool auto_redeem { get; set; }
        public float   percentage_discount { get; set; }
        public string valid_to { get; set; }
        public string valid_from { get; set; }
    }
}
