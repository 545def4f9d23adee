/*
 * Holds the list of payment transfer lines nested under ComplementPaymentsTaxesP.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class ComplementTraslatesP
{
    public List<ComplementTraslateP>? TrasladoP { get; set; }
}
