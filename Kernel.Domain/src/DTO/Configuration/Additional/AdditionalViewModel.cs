/*
 * Additional item with a code, name and price, all marked Required. Required on the int and
 * decimal fields can never fail, because an absent value defaults to zero.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Additional
{
    public class AdditionalViewModel
    {
        [Required]
        public int id_additional { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public decimal price { get; set; }
    }
}
