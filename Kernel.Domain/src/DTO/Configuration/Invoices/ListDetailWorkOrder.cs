/*
 * One exam or profile line of a work order, with its pricing and tax-catalogue data. The exam,
 * profile, price and curve ids are all nullable, so a row may carry any subset of them, while
 * id_class_product_service and id_unit are plain ints. Prices, tax, discount and retention are
 * decimals.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListDetailWorkOrder
{
    public int id_work_order { get; set; }
    public int? id_work_order_exam { get; set; }
    public int? id_work_order_profile { get; set; }
    public int? id_exam { get; set; }
    public int? id_profile { get; set; }
    public int? id_price { get; set; }
    public int? id_profile_price { get; set; }
    public int? id_profile_curve_price { get; set; }
    public int id_class_product_service { get; set; }
    public int? id_product_code_service { get; set; }
    public int id_unit { get; set; }
    public string nim { get; set; }
    public string identification_code { get; set; }
    public string name { get; set; }
    public decimal price { get; set; }
    /// <summary>
    /// price and price_urgent are separate amounts; nothing here decides which one applies.
    /// </summary>
    public decimal price_urgent { get; set; }
    public decimal price_tax { get; set; }
    public decimal total_discount { get; set; }
    public string class_product_code_service { get; set; }
    public string product_code_service { get; set; }
    public string code_unit { get; set; }
    public string name_unit { get; set; }
    public string name_patient { get; set; }
    public decimal retention { get; set; }
}
