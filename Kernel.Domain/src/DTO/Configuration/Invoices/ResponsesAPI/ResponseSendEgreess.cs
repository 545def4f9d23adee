/*
 * Models an invoice request for egresses as nested classes: header data, line concepts, client,
 * credentials and optional complements. Money amounts are decimal throughout, while codes, options
 * and flags travel as strings.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices.ResponsesAPI;

public class ResponseSendEgreess
{
    public DatosFactura? datos_factura { get; set; }
    public List<Concepto>? conceptos { get; set; }
    public string? method { get; set; }
    public string? cuenta { get; set; }
    public string? user { get; set; }
    public string? password { get; set; }
    /// <summary>
    /// getPdf and enviarFactura are strings, not booleans, so they serialize as text.
    /// </summary>
    public string? getPdf { get; set; }
    public string? enviarFactura { get; set; }
    public Cliente? cliente { get; set; }
    /// <summary>
    /// Typed as object, so any complement shape can be assigned and serializes according to its
    /// runtime type.
    /// </summary>
    public object? Complementos { get; set; }
}

public class DatosFactura
{
    public string? Version { get; set; }
    public string? no_sucursal { get; set; }
    public string? folio_recibo { get; set; }
    public string? serie_recibo { get; set; }
    public string? FormaPago { get; set; }
    public string? TipoCambio { get; set; }
    public string? MetodoPago { get; set; }
    public string? RegimenFiscal { get; set; }
    public string? LugarExpedicion { get; set; }
    public string? Moneda { get; set; }
    public string? NumCtaPago { get; set; }
    /// <summary>
    /// TipoDeComprobante and tipoDeComprobante are separate properties that differ only by case;
    /// each serializes under its own name.
    /// </summary>
    public string? TipoDeComprobante { get; set; }
    public string? tipoDeComprobante { get; set; }
    public string? CondicionesDePago { get; set; }
    public decimal SubTotal { get; set; }
    public Impuestos? Impuestos { get; set; }
    public CfdiRelacionados? CfdiRelacionados { get; set; }
    public string? comentarios { get; set; }
    public string? Exportacion { get; set; }
    /// <summary>
    /// Payment number and payment count are plain ints, so when omitted they default to 0.
    /// </summary>
    public int numero_de_pago { get; set; }
    public int cantidad_de_pagos { get; set; }
}

/// <summary>
/// Used both at invoice level in DatosFactura and per line in Concepto.
/// </summary>
public class Impuestos
{
    public decimal TotalImpuestosTrasladados { get; set; }
    public List<Traslado>? Traslados { get; set; }
}

public class Traslado
{
    public decimal Base { get; set; }
    public string? Impuesto { get; set; }
    public string? TipoFactor { get; set; }
    public string? TasaOCuota { get; set; }
    public decimal Importe { get; set; }
}

public class CfdiRelacionados
{
    public string? TipoRelacion { get; set; }
    public List<CfdiRelacionado>? CfdiRelacionado { get; set; }
}

public class CfdiRelacionado
{
    public string? UUID { get; set; }
}

public class Concepto
{
    public string? ClaveProdServ { get; set; }
    public string? ClaveUnidad { get; set; }
    public string? unidad { get; set; }
    /// <summary>
    /// Importe, Cantidad and ValorUnitario are set independently; no code here computes one from
    /// the others.
    /// </summary>
    public decimal Importe { get; set; }
    public string? noIdentificacion { get; set; }
    /// <summary>
    /// An int, so fractional quantities cannot be expressed.
    /// </summary>
    public int Cantidad { get; set; }
    public string? descripcion { get; set; }
    public decimal ValorUnitario { get; set; }
    public Impuestos? Impuestos { get; set; }
}

public class Cliente
{
    public int id { get; set; }
    public string? UsoCFDI { get; set; }
    public string? Nombre { get; set; }
    public string? Rfc { get; set; }
    public string? RegimenFiscalReceptor { get; set; }
    public string? DomicilioFiscalReceptor { get; set; }
}
