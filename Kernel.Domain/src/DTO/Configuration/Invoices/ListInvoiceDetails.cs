/*
 * One invoice line, as sent in CreateViewModel.listInvoiceDetails. It links the line to a work
 * order, its exam or profile and its price row, and carries product, unit and patient data with
 * the price, discount, tax and retention amounts. The fields ending in Global, plus
 * description_global, hold a second set of price, discount, unit and description values next to
 * the per-test ones.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListInvoiceDetails
{
    public int? id_invoice_detail { get; set; }
    public int? id_invoice { get; set; }
    /// <summary>
    /// Can not be null, obligatory
    /// </summary>
    public int id_work_order { get; set; }
    public int? id_work_order_exam { get; set; }
    public int? id_work_order_profile { get; set; }
    public int? id_price { get; set; }
    public int? id_profile_price { get; set; }
    /// <summary>
    /// Can be filled from outside the class; keeps its default of null when not set.
    /// </summary>
    public int? id_profile_curve_price { get; set; }
    public int id_class_product_service { get; set; }
    public int? id_product_service { get; set; }
    public int id_unit { get; set; }
    public string product_code_service { get; set; }
    public string identification_code { get; set; }
    public string code_unit { get; set; }
    public string name_unit { get; set; }
    public string nim { get; set; }
    public string description { get; set; }
    public decimal price { get; set; }
    public decimal price_urgent { get; set; }
    public decimal total_discount { get; set; }
    public decimal price_tax { get; set; }
    public decimal price_retentions { get; set; }
    public string name_patient { get; set; }
    public bool is_general_public { get; set; }
    public string type_invoice_company { get; set; }
    /// <summary>
    /// priceGlobal is double, while price_discount_Global is decimal.
    /// </summary>
    public double priceGlobal { get; set; }
    public decimal price_discount_Global { get; set; }
    public string code_unit_Global { get; set; }
    public string description_global { get; set; }
    public List<ListInvoicesExamsAndProfiles> ListInvoicesExamsAndProfiles { get; set; }
    /// <summary>
    /// is_deleted is a plain bool, so it is false when not sent.
    /// </summary>
    public bool is_deleted { get; set; }
}
