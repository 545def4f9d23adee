/*
 * One egress invoice row, as in CreateViewModel.ListInvoicesEgreesses: identifiers, decimal
 * totals, currency, UUID, product and unit codes, concept and discount.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListInvoicesEgreess
{
    public int id_invoice { get; set; }
    public int id_pay_form { get; set; }
    public string folio { get; set; }
    public decimal total { get; set; }
    public decimal subtotal { get; set; }
    public decimal totalTax { get; set; }
    public string code_coin { get; set; }
    public string uuid { get; set; }
    public string productCode { get; set; }
    public string unitCode { get; set; }
    public string concept { get; set; }
    public decimal discount { get; set; }
}
