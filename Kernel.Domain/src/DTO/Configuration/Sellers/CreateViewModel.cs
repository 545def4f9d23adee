/*
 * Creates a seller, where name and both surnames are Required, so null, empty or whitespace text
 * fails, while phone and email are not checked.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sellers
{
    public class CreateViewModel
    {
        [Required]
        public string name { get; set; }
        [Required]
        public string paternal_surname { get; set; }
        [Required]
        public string maternal_surname { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
    }
}
