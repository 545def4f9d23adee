/*
 * Validates a new specimen origin, where three ids must be positive, the preparation transport id
 * is optional, and the name and abbreviation are length-limited.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SpecimenOrigins
{
    public class CreateViewModel
    {
        /// <summary>
        /// Range rejects a missing id, because an omitted int stays 0, and the {0}, {1} and {2} in
        /// the message become the field name, 1 and int.MaxValue.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_specimen { get; set; }
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_specimen_provenance { get; set; }
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_type_transport { get; set; }
        public int? id_preparation_type_transport { get; set; }
        /// <summary>
        /// StringLength limits are inclusive, so a 3-character name passes while a 2-character or
        /// 513-character name fails.
        /// </summary>
        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre debe tener más de 3 caracteres y menos de 512.")]
        public string name { get; set; }
        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "La abreviación debe tener uno o más caracteres y menos de 50.")]
        public string abbreviation { get; set; }
    }
}
