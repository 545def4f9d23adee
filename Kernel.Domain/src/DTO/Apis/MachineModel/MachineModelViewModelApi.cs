/*
 * Machine model payloads. The external-id shape and the local-id shape both require brand and
 * model text. UpdateStatus sends status as a string, where the other two shapes hold it as a bool.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Apis.MachineModel
{
    public class MachineModelViewModelApi
    {
        public int id_dalvetix_machine_model { get; set; }
        public int id_dalvetix_brand { get; set; }
        [Required]
        public string brand { get; set; }
        public bool status { get; set; }
        [Required]
        public string model { get; set; }
        public int id_external { get; set; }
    }

    public class MachineViewModelApi
    {
        [Required]
        public int id_machine_model { get; set; }
        /// <summary>
        /// Only this shape has a nullable brand id, so a model can be sent with brand text but no
        /// brand id.
        /// </summary>
        public int? id_brand { get; set; }
        [Required]
        public string brand { get; set; }
        public bool status { get; set; }
        [Required]
        public string model { get; set; }
        public int id_external { get; set; }
    }

    public class UpdateStatus
    {
        public int id_dalvetix_machine_model { get; set; }
        public string status { get; set; }
    }
}
