/*
 * Price row for a profile curve: an exist flag, price ids, a sampling count and a decimal price;
 * only id_profile_price may be null.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListCurvesInvoice
{
    public bool exist { get; set; }
    public int id_profile_curve_price { get; set; }
    public int? id_profile_price { get; set; }
    public int id_price { get; set; }
    public int number_sampling { get; set; }
    public decimal price { get; set; }
}
