/*
 * Updates a specimen origin with the same fields as the create model but only Required checks,
 * which on the int ids pass for any value, including 0, with no range or length limits.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SpecimenOrigins
{
    public class UpdateViewModel
    {
        [Required]
        public int id_specimen_origin { get; set; }
        [Required]
        public int id_specimen { get; set; }
        [Required]
        public int id_specimen_provenance { get; set; }
        [Required]
        public int id_type_transport { get; set; }
        public int? id_preparation_type_transport { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
