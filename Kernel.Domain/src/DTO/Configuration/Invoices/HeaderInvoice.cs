/*
 * Flat header of an ordinary invoice: strings carry the codes, series and folio, doubles carry the
 * amounts, and Impuestos nests the header tax totals.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices
{
    /// <summary>
    /// Header (datos_factura) of an ordinary invoice payload.
    /// </summary>
    public class HeaderInvoice
    {
        public string Version { get; set; }
        public string FormaPago { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public string TipoCambio { get; set; }
        public string MetodoPago { get; set; }
        public string RegimenFiscal { get; set; }
        public string LugarExpedicion { get; set; }
        public string Moneda { get; set; }
        public string TipoDeComprobante { get; set; }
        public string Exportacion { get; set; }
        public double SubTotal { get; set; }
        /// <summary>
        /// comentarios is the one field this header has that the general-public header lacks.
        /// </summary>
        public string comentarios { get; set; }
        public double Total { get; set; }
        public HeaderTaxes Impuestos { get; set; }
    }
}
