/*
 * Identifies a work order, patient and branch, all marked required, plus a company id that is 0
 * when unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class UpdateViewModel
    {
        [Required]
        public int id_work_order { get; set; }

        [Required]
        public int id_patient { get; set; }

        [Required]
        public int id_branch { get; set; }

        public int id_company { get; set; }
    }
}
