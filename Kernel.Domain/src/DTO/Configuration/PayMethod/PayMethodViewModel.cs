/*
 * Returns one payment method with its id, name and abbreviation, with no validation.
 */
namespace Kernel.Domain.DTO.Configuration.PayMethod
{
    public class PayMethodViewModel
    {
        public int id_pay_method { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
    }
}
