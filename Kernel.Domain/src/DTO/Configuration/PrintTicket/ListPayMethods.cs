/*
 * Wraps one payment method name so that PrintTicketViewModel can list several.
 */
namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class ListPayMethods
    {
        public string name_paymethods { get; set; }
    }
}
