/*
 * View of a machine model, with a nullable brand id, a bool status and an external id.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.MachineModel
{
    public class MachineModelViewModel
    {
        /// <summary>
        /// Being an int, this always holds a value, so Required does not reject a missing id.
        /// </summary>
        [Required]
        public int id_machine_model { get; set; }

        public int? id_brand { get; set; }

        [Required]
        public string brand { get; set; }

        public bool status { get; set; }

        [Required]
        public string model { get; set; }

        public int id_external { get; set; }

    }
}
