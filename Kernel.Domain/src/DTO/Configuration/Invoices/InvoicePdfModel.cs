/*
 * Data for rendering an invoice PDF: InvoicePdfModel holds the header, stamp and certification
 * fields, plus one receptor, one issuer and a list of detail lines. Dates, times, folio, exchange
 * rate and version are all strings, so any formatting must be done before they are set. Only
 * InvoiceDetailsModel holds numbers: an int quantity and decimal amounts.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Invoices;

public class InvoicePdfModel
{
    public string TypeDocument { get; set; }
    public string Folio { get; set; }
    public string Serie { get; set; }
    public string PayForm { get; set; }
    public string PayMethod { get; set; }
    public string Coin { get; set; }
    public string TypeChange { get; set; }
    public string ExpeditionPlace { get; set; }
    public string Version { get; set; }
    public string CreatedDate { get; set; }
    public string TimeCreated { get; set; }
    public string NoSerie { get; set; }
    public string FiscalFolio { get; set; }
    public string CertificationDateTime { get; set; }
    public string RouteLogo { get; set; }
    public string DigitalStampCfdi { get; set; }
    public string StampSat { get; set; }
    public string DigitalStampCertificationSat { get; set; }
    public string CertificationSat { get; set; }
    /// <summary>
    /// Receptor and Issuing are separate types whose property names end in R and I, so the two
    /// parties stay apart when bound into a template.
    /// </summary>
    public InvoiceReceptorModel Receptor { get; set; }
    public InvoiceIssuingModel Issuing { get; set; }
    public List<InvoiceDetailsModel> Details { get; set; }
}

public class InvoiceReceptorModel
{
    public string CommercialNameR { get; set; }
    public string RfcR { get; set; }
    public string NameTaxeRegimeR { get; set; }
    public string ExpeditionPlaceR { get; set; }
}

public class InvoiceIssuingModel
{
    public string CommercialNameI { get; set; }
    public string RfcI { get; set; }
    public string NameTaxeRegimeI { get; set; }
    public string ExpeditionPlaceI { get; set; }
    /// <summary>
    /// Of the two parties, only the issuer has an address field.
    /// </summary>
    public string AddressI { get; set; }
}

public class InvoiceDetailsModel
{
    /// <summary>
    /// Quantity is an int, so a fractional quantity cannot be stored here.
    /// </summary>
    public int Quantity { get; set; }
    public string ProductCode { get; set; }
    public string UnitCode { get; set; }
    public string Concept { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Import { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
}
