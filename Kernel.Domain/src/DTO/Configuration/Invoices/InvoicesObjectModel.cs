/*
 * Request shape for a regular invoice: InvoiceObjectModel holds credentials, flags sent as text, a
 * method name, a header, an InformationClientInvoice customer and ConceptsInvoice lines. The taxes
 * of each concept sit in ConceptsTaxes, split into a transfer list and a retention list.
 * HeaderTaxes repeats that split for the whole document and adds totals.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoiceObjectModel
{
    public string cuenta { get; set; }
    public string user { get; set; }
    public string password { get; set; }
    public string getPdf { get; set; }
    public string enviarFactura { get; set; }
    public List<ConceptsInvoice> conceptos { get; set; }
    public HeaderInvoice datos_factura { get; set; }
    public string method { get; set; }
    public InformationClientInvoice cliente { get; set; }
}

public class HeaderTaxes
{
    /// <summary>
    /// The totals are plain properties, not computed from Traslados and Retenciones, so they hold
    /// whatever value is assigned.
    /// </summary>
    public double TotalImpuestosTrasladados { get; set; }
    public double TotalImpuestosRetenidos { get; set; }
    public List<TransfersTaxes> Traslados { get; set; }
    public List<TransfersRetentions> Retenciones { get; set; }
}

public class TransfersRetentions
{
    public string Impuesto { get; set; }
    public double Importe { get; set; }
}

/// <summary>
/// Has the same members as InformationClientGeneralPublic.
/// </summary>
public class InformationClientInvoice
{
    public int id { get; set; }
    public string UsoCFDI { get; set; }
    public string Nombre { get; set; }
    public string Rfc { get; set; }
    public string DomicilioFiscalReceptor { get; set; }
    public string RegimenFiscalReceptor { get; set; }
    public string correo { get; set; }
}

public class ConceptsInvoice
{
    public string ClaveProdServ { get; set; }
    public string ClaveUnidad { get; set; }
    public string Cantidad { get; set; }
    public string descripcion { get; set; }
    public double ValorUnitario { get; set; }
    public double Importe { get; set; }
    public string ObjetoImp { get; set; }
    public ConceptsTaxes Impuestos { get; set; }
}

public class ConceptsTaxes
{
    public List<TransfersTaxes> Traslados { get; set; }
    /// <summary>
    /// Retentions on a concept use ListTransfersRetentions, while HeaderTaxes uses
    /// TransfersRetentions.
    /// </summary>
    public List<ListTransfersRetentions> Retenciones { get; set; }
}
