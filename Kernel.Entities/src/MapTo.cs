/*
 * Pairs the text in loinc with the text in map_to, with an optional comment; both codes are
 * Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Mapto
    {
        [Required]
        public string loinc { get; set; }
        [Required]
        public string map_to { get; set; }
        public string? comment { get; set; }
    }
}
