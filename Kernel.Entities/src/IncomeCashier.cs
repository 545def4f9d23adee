/*
 * A cash amount recorded against a branch and a payment, with an operation flag and a registration
 * date; keyed on id_income_cashier.
 */
namespace Kernel.Entities.Configuration
{
    public class IncomeCashier
    {
        public int id_income_cashier { get; set; }
        public decimal cash { get; set; }
        public int id_branch { get; set; }
        public int id_payment { get; set; }
        public bool operation { get; set; }
        public DateTime registration_date { get; set; }
    }
}
