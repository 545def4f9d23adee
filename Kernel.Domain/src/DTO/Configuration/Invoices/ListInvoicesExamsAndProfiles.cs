/*
 * One exam or profile line: the amount as text, a name, a code, and the price and discounted price
 * as double.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListInvoicesExamsAndProfiles
{
    public string amount { get; set; }
    public string NameExamAndProfile { get; set; }
    public double price { get; set; }
    public double priceDiscount { get; set; }
    public string code { get; set; }
}
