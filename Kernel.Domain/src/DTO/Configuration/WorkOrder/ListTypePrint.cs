/*
 * Holds a single print-type id, marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListTypePrint
    {
        [Required]
        public int id_print_type { get; set; }
    }
}
