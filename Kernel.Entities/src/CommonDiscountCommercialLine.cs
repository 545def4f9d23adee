/*
 * Links one CommonDiscount to one CommercialLine by id, with a navigation to each side.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountCommercialLine
{
    public int id_common_discount { get; set; }
    public int id_commercial_line { get; set;}

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }
    [ForeignKey("id_commercial_line")]
    public CommercialLine? CommercialLine { get; set; }

}
