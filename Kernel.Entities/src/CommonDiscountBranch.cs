/*
 * Links one CommonDiscount to one Branch by id, with a navigation to each side.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommonDiscountBranch
{
    public int id_common_discount { get; set; }
    public int id_branch { get; set;}

    [ForeignKey("id_common_discount")]
    public CommonDiscount? CommonDiscount { get; set; }
    [ForeignKey("id_branch")]
    public Branch? Branch { get; set; }

}
