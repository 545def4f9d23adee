/*
 * One invoice in a listing: id, pay form, folio, date as text, amounts, currency, UUID and an
 * is_paid flag; total is double, while subtotal and totalTax are decimal.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListInvoices
{
    public int id_invoice { get; set; }
    public int id_pay_form { get; set; }
    public string folio { get; set; }
    public string date { get; set; }
    public double total { get; set; }
    public decimal subtotal { get; set; }
    public decimal totalTax { get; set; }
    public string code_coin { get; set; }
    public string code_pay_form { get; set; }
    public string name_pay_form { get; set; }
    public string uuid { get; set; }
    public bool is_paid { get; set; }
}
