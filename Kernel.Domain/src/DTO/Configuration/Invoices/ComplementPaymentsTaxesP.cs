/*
 * Top of the payment tax nesting: TrasladosP holds a list of ComplementTraslateP.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class ComplementPaymentsTaxesP
{
    public ComplementTraslatesP? TrasladosP { get; set; }
}
