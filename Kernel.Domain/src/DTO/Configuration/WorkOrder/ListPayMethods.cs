/*
 * One payment on a work order: a required method id, a required decimal amount and an optional
 * branch id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListPayMethods
    {
        [Required]
        public int id_pay_method { get; set; }
        [Required]
        [Column(TypeName = "18,4")]
        public decimal amount { get; set; }
        public Nullable<int> id_branch { get; set; }
    }
}
