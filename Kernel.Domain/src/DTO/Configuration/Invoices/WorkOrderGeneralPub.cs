/*
 * Summarizes a work order for invoicing: order, patient and branch, the product and unit codes to
 * bill under, decimal price, urgent price, tax and discount totals, and its detail lines.
 * date_work_order is a string, so its format depends on whoever fills it.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class WorkOrderGeneralPub
{
    public int id_work_order { get; set; }
    public string? nim { get; set; }
    public string? name_patient { get; set; }
    public string? name_branch { get; set; }
    public string? date_work_order { get; set; }
    public int id_product_code_service { get; set; }
    public int id_unit_code { get; set; }
    public string? product_code_service { get; set; }
    public string? code_unit { get; set; }
    public string? name_unit { get; set; }
    public decimal price { get; set; }
    public decimal price_urgent { get; set; }
    public decimal price_tax { get; set; }
    public decimal total_discount { get; set; }
    public List<ListDetailWorkOrder>? listTest { get; set; }
}
