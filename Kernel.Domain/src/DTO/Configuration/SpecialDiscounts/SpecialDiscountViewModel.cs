/*
 * One discount with its code, an optional authorizer id, an optional percentage, and used_at,
 * which stays null until set.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class SpecialDiscountViewModel
    {
        public int id_special_discount {get; set;}
        public string code {get; set;}
        public int? id_authorized {get; set;}
        public float? percentage { get; set; }
        public DateTime? used_at { get; set; }
    }
}
