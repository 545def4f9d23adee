/*
 * A test row for an update, with an optional row id, profile and exam ids, an is_deleted flag, and
 * a percentage that cannot be null.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class UpdateTestViewModel
    {
        public int? id_special_discount_test {get;set;}
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public bool is_deleted { get; set; }
        public float percentage { get; set; }
    }
}
