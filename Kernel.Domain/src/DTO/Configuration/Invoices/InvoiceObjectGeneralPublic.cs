/*
 * Request shape for a general-public invoice: account credentials, flags sent as text, a method
 * name, a header, a customer and concept lines. InvoiceObjectGeneralPublicModel is the root; it
 * holds ConceptsInvoiceGlobalInformation lines and one InformationClientGeneralPublic customer.
 * Each concept nests its taxes in ConceptsTaxes, the same type that ConceptsInvoice uses.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoiceObjectGeneralPublicModel
{
    public string cuenta { get; set; }
    public string user { get; set; }
    public string password { get; set; }
    /// <summary>
    /// getPdf and enviarFactura are strings here, while the payment complement request carries the
    /// same flags as bool.
    /// </summary>
    public string getPdf { get; set; }
    public string enviarFactura { get; set; }
    public List<ConceptsInvoiceGlobalInformation> conceptos { get; set; }
    public HeaderInvoiceGeneralPublic datos_factura { get; set; }
    public string method { get; set; }
    public InformationClientGeneralPublic cliente { get; set; }
}

public class GlobalInformation
{
    /// <summary>
    /// Period, months and year are all held as text, not as numbers.
    /// </summary>
    public string Periodicidad { get; set; }
    public string Meses { get; set; }
    public string Año { get; set; }
}

public class ConceptsInvoiceGlobalInformation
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

public class InformationClientGeneralPublic
{
    public int id { get; set; }
    public string UsoCFDI { get; set; }
    public string Nombre { get; set; }
    public string Rfc { get; set; }
    public string DomicilioFiscalReceptor { get; set; }
    public string RegimenFiscalReceptor { get; set; }
    public string correo { get; set; }
}
