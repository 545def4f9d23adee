using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.MachineModel
{
    /// <summary>
    /// Input for editing a machine model; it carries both local ids and the id_dalvetix ids so each
    /// side can be matched.
    /// </summary>
    public class UpdateViewModel
    {
        public int id_dalvetix { get; set; }
        public int id_dalvetix_machine_model { get; set; }
        public int id_dalvetix_brand { get; set; }
        public int id_brand { get; set; }
        public int id_machine_model { get; set; }
        /// <summary>
        /// Required is only on brand and model; the ids default to zero when they are omitted.
        /// </summary>
        [Required]
        public string brand { get; set; } = null!;
        [Required]
        public string model { get; set; } = null!;
        public string status { get; set; } = null!;
        public int id_external { get; set; }
    }
}
