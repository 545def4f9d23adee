/*
 * Update input for a specimen: id_specimen picks the record, and name and abbreviation must both
 * be non-blank text.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Specimen
{
    public class UpdateViewModel
    {
        [Required]
        public int id_specimen { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
