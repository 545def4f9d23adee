/*
 * Table row for a machine model, with a branch name and a count.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.MachineModel
{
    public class MachineModelTableViewModel
    {
        /// <summary>
        /// An int always has a value (0 when unset), so Required does not reject a missing id.
        /// </summary>
        [Required]
        public int id_machine_model { get; set; }

        [Required]
        public string brand { get; set; }

        [Required]
        public string model { get; set; }

        public string name_branch { get; set; }
        public int total_count { get; set; }

    }
}
