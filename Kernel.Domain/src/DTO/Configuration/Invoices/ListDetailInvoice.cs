/*
 * One billed line of an invoice view: the exam or profile work-order id (either may be null), the
 * test name and code, unit price, discount, and the patient's NIM and names.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListDetailInvoice
{
    public int? id_work_order_exam { get; set; }
    public int? id_work_order_profile { get; set; }
    public string? name_test { get; set; }
    public string? code_test { get; set; }
    public decimal unit_price { get; set; }
    public decimal discount { get; set; }
    public string nim { get; set; }
    public string name_patient { get; set; }
    public string paternal_surname { get; set; }
    public string maternal_surname { get; set; }
}
