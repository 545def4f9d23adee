/*
 * Holds a new payment method; Required rejects a null, empty or whitespace-only name or
 * abbreviation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PayMethod
{
    public class CreateViewModel
    {
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
