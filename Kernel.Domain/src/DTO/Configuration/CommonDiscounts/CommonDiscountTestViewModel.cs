/*
 * One discounted test, an exam or a profile chosen by the nullable ids, with a percentage, an
 * is_curve flag and a list of curve discounts.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountTestViewModel
    {
        public int id_common_discount_test { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public bool is_curve { get; set; }
        public float percentege { get; set; }
        public List<ListCurvesViewModel> list_curves { get; set; }
    }
}
