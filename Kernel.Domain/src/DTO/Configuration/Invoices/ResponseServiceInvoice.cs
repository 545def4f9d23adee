/*
 * Holds an invoice service reply: a transaction id and processing time at the top level, with the
 * detailed outcome nested in ResponseResult.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ResponseServiceInvoice
{
    public string? id_transaccion { get; set; }
    public string? ifactura_total_processing_time { get; set; }
    public ResponseResult? result { get; set; }
}

/// <summary>
/// Every field is a string, including dates, times and pdfBase64, whose text must be decoded from
/// base64 before use as bytes.
/// </summary>
public class ResponseResult
{
    public string? error { get; set; }
    public string? RFC { get; set; }
    public string? UUID { get; set; }
    public string? acuse { get; set; }
    public string? client_email { get; set; }
    public string? data { get; set; }
    public string? email_result { get; set; }
    public string? refID { get; set; }
    public string? retcode { get; set; }
    public string? stampdate { get; set; }
    public string? total_processing_time { get; set; }
    public string? user { get; set; }
    public string? wservice_id { get; set; }
    public string? pdfBase64 { get; set; }
}
