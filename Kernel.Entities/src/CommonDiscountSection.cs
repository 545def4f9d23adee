/*
 * Links a CommonDiscount to a section. Only the discount has a navigation, so id_section is a bare
 * number, and the row has no deleted_at.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountSection : ICreate, IUpdate
{
    public int id_common_discount { get; set; }
    public int id_section { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }

}
