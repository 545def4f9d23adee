/*
 * One specimen by id and name, listed under PrintTicketViewModel.pendingSpecimens.
 */
namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class ListPendingSpecimen
    {
        public int id_specimen { get; set; }
        public string name_specimen { get; set; }
    }
}
