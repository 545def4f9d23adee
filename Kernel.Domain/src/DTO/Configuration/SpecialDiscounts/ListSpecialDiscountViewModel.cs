/*
 * Lists one special discount: its ids, code, status, percentage, the names of the creating and
 * authorizing users, and its per-test rows. The authorizer id may be null.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class ListSpecialDiscountViewModel
    {
        public int id_special_discount { get; set; }
        public int id_user { get; set; }
        public int? id_authorized { get; set; }
        public string code { get; set; }
        public string status { get; set; }
        public float? percentage { get; set; }
        /// <summary>
        /// used_at is text here, while SpecialDiscountViewModel holds it as a nullable DateTime.
        /// </summary>
        public string used_at { get; set; }
        public string name_user_created { get; set; }
        public string name_user_authorized { get; set; }
        public List<ListTestSpecialDiscounts> ListTest { get; set; }
    }

    /// <summary>
    /// Each test row has a nullable id_profile and a nullable id_exam, and nothing here requires
    /// exactly one of them, plus its own optional percentage and an is_deleted flag.
    /// </summary>
    public class ListTestSpecialDiscounts {
        public int id_special_discount_test { get; set; }
        public int id_special_discount { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public float? percentage { get; set; }
        public string name_test { get; set; }
        public bool is_deleted { get; set; }
    }
}
