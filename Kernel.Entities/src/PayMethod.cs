/*
 * A payment method with an abbreviation and a name. Two separate flags mark whether it is visible
 * on invoices and on work orders.
 */
namespace Kernel.Entities.Configuration
{
    public class PayMethod
    {
        public int id_pay_method { get; set; }
        public string? abbreviation { get; set; }
        public string? name { get; set; }
        public bool visibility_invoice { get; set; }
        public bool visibility_work_order { get; set; }
    }
}
