/*
 * Input for creating a specimen: name and abbreviation, each rejected by Required when null, empty
 * or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Specimen
{
    public class CreateViewModel
    {
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
