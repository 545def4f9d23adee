/*
 * One machine as shown to a caller: the create fields plus its own id_machine, a status flag, and
 * name_ fields for the model, branch and section, which carry no validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Machine
{
    public class MachineViewModel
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
        public bool status { get; set; }
        public string name_machine_model { get; set; }
        public string name_branch { get; set; }
        public string name_section { get; set; }
    }
}
