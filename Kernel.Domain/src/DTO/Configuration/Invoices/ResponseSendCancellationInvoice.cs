/*
 * Cancellation request body: a transaction id, a method, account credentials and a list of
 * ListCancellations, each giving a UUID, a reason and a substitute folio.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListCancellations
{
    public string uuid { get; set; }
    public string Motivo { get; set; }
    public string FolioSustitucion { get; set; }

}

public class ResponseSendCancellationInvoice
{
    public int id_transaccion { get; set; }
    public string method { get; set; }
    public string cuenta { get; set; }
    public string user { get; set; }
    public string password { get; set; }
    public List<ListCancellations> cancelaciones { get; set; }

}
