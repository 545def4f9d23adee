/*
 * Input for creating a machine model: brand and model are Required, so a null or empty value fails
 * validation; status is not Required, though it starts as null!.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.MachineModel
{
    public class CreateViewModel
    {
        public int id_brand { get; set; }
        public int id_dalvetix_brand { get; set; } 

        [Required]
        public string brand { get; set; } = null!;

        public int id_dalvetix_machine_model { get; set; }

        public string status { get; set; } = null!;

        [Required]
        public string model { get; set; } = null!;

    }
}
