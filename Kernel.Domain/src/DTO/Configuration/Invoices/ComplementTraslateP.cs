/*
 * One payment transfer tax line; base and amount are double, while tax, factor and rate stay
 * strings.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class ComplementTraslateP
{
    public double BaseP { get; set; }
    public string? ImpuestoP { get; set; }
    public string? TipoFactorP { get; set; }
    public string? TasaOCuotaP { get; set; }
    public double ImporteP { get; set; }
}
