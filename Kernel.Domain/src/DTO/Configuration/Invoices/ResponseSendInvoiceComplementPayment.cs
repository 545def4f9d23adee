/*
 * Request body for a payment complement invoice. The root holds credentials, bool flags, a header,
 * concept lines, a client and Complementos; each item of Complementos wraps a Pagos list of
 * ComplementPaymentPay entries with a version, totals and payment detail. Concept amounts are
 * strings, while the header and complement totals are double. Reference-type properties start as
 * null!, which leaves them null at runtime but silences the nullable warning, so each one must be
 * assigned before the object is used.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices
{
    public class ResponseSendInvoiceComplementPayment
    {
        public int id_transaccion { get; set; }
        public string cuenta { get; set; } = null!;
        public string user { get; set; } = null!;
        public string password { get; set; } = null!;
        /// <summary>
        /// getPdf and enviarFactura are bool here, so both are false unless set.
        /// </summary>
        public bool getPdf { get; set; }
        public string method { get; set; } = null!;
        public bool enviarFactura { get; set; }
        public ComplementPaymentHeader datos_factura { get; set; } = null!;
        public List<ComplementPaymentConcepts> conceptos { get; set; } = null!;
        public ComplementPaymentClient cliente { get; set; } = null!;
        public List<ComplementPaymentPays> Complementos { get; set; } = null!; //ira una lista de objetos ya que podrian ser multiples pagos efectudados por el cliente pero en mi caso solo va a ser una factura
    }
    public class ComplementPaymentHeader
    {
        public string Version { get; set; } = null!;
        public string RegimenFiscal { get; set; } = null!;
        public string LugarExpedicion { get; set; } = null!;
        public string Moneda { get; set; } = null!;
        public string TipoDeComprobante { get; set; } = null!;
        public string numero_de_pago { get; set; } = null!;
        /// <summary>
        /// cantidad_de_pagos is an int, while numero_de_pago is text.
        /// </summary>
        public int cantidad_de_pagos { get; set; }
        public string Exportacion { get; set; } = null!;
        public double SubTotal { get; set; }
        public double Total { get; set; }
    }
    public class ComplementPaymentConcepts
    {
        public string ClaveProdServ { get; set; } = null!;
        public string ClaveUnidad { get; set; } = null!;
        /// <summary>
        /// Importe and ValorUnitario are strings here, unlike the double amounts of
        /// ConceptsInvoice, so they must be formatted as text before they are assigned.
        /// </summary>
        public string Importe { get; set; } = null!;
        public string Cantidad { get; set; } = null!;
        public string Descripcion { get; set; } = null!;
        public string ValorUnitario { get; set; } = null!;

        public string ObjetoImp { get; set; } = null!;
    }

    public class ComplementPaymentClient
    {
        public int id { get; set; }
        public string UsoCFDI { get; set; } = null!;
        public string nombre { get; set; } = null!;
        public string rfc { get; set; } = null!;
        public string DomicilioFiscalReceptor { get; set; } = null!;
        public string RegimenFiscalReceptor { get; set; } = null!;
    }
    public class ComplementPaymentPays
    {
        public List<ComplementPaymentPay> Pagos { get; set; } = null!;
    }
    /// <summary>
    /// Este modelo va a tener varios objetos debido al plug plugin que estamos utilizando (PUEDEN SER MULTIPLES)
    /// </summary>
    public class ComplementPaymentPay
    {
        public string Version { get; set; } = null!;
        public ComplementPaymentTotal Totales { get; set; } = null!;
        public ComplementPaymentDetail Pago { get; set; } = null!;
    }
    public class ComplementPaymentTotal
    {
        /// <summary>
        /// These totals hold one named transfer base and its tax, plus the payment sum, all as
        /// double.
        /// </summary>
        public double TotalTrasladosBaseIVA16 { get; set; }
        public double TotalTrasladosImpuestoIVA16 { get; set; }
        public double MontoTotalPagos { get; set; }
    }
    /// <summary>
    /// ComplementTaxesDR wraps ComplementTransfersDR, which wraps the TrasladoDR list, giving two
    /// levels of nesting above the items.
    /// </summary>
    public class ComplementTaxesDR
    {
        public ComplementTransfersDR TrasladosDR { get; set; } = null!;
    }
    public class ComplementTransfersDR
    {
        public List<ComplementTransferDR> TrasladoDR { get; set; } = null!;
    }
}
