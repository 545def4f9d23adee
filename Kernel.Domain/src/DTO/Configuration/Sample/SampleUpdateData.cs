/*
 * Updates a sample's comments by nim, and Required rejects a nim that is null, empty or only
 * whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class SampleUpdateData
    {
        [Required]
        public string nim { get; set; }
        public string? comments { get; set; }
    }
}
