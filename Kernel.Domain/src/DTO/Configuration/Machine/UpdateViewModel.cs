/*
 * Input for editing a machine chosen by id_machine, with the same required fields as creation but
 * no status or display names.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Machine
{
    public class UpdateViewModel
    {

        [Required]
        public int id_machine { get; set; }
        [Required]
        public int id_machine_model { get; set; }
        [Required]
        public int id_branch { get; set; }
        [Required]
        public int id_section { get; set; }
        [Required]
        public string serial_number { get; set; }
    }
}
