/*
 * Input for creating a machine: the model, branch and section ids, plus a required serial number.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Machine
{
    public class CreateViewModel
    {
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
