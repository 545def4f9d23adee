/*
 * One invoice row as used in payment lists: identifiers, series, folio, amounts and, for partial
 * payments, the installment number with the previous, paid and outstanding balances.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListFilterInvoices
{
    public int id_invoice { get; set; }
    public int id_pay_method { get; set; }
    public int id_coin { get; set; }
    public string uuid { get; set; }
    public string serie { get; set; }
    public string folio { get; set; }
    public string date { get; set; }
    /// <summary>
    /// subtotal, total_taxes and total are double, while the payment amounts below are decimal.
    /// </summary>
    public double subtotal { get; set; }
    public double total_taxes { get; set; }
    public double total { get; set; }
    public string code_coin { get; set; }
    public string version { get; set; }
    public string code_pay_method { get; set; }
    public decimal type_change { get; set; } 
    public string name_type_method { get; set; }
    public int parciality_number { get; set; }
    public decimal previous_amount { get; set; }
    public decimal payment_amount { get; set; }
    public decimal outside_balance { get; set; }
}
