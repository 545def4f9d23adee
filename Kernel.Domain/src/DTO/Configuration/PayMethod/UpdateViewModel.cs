/*
 * Carries an edit to a payment method. Required rejects blank strings, but it never fails on the
 * int id, so 0 passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PayMethod
{
    public class UpdateViewModel
    {
        [Required]
        public int id_pay_method { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
    }
}
