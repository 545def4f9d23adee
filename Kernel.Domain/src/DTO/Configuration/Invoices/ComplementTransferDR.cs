/*
 * One transfer tax line with DR suffixes; base and amount are double, while tax, factor and rate
 * are strings.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class ComplementTransferDR
{
    public double BaseDR { get; set; }
    public string? ImpuestoDR { get; set; }
    public string? TipoFactorDR { get; set; }
    public string? TasaOCuotaDR { get; set; }
    public double ImporteDR { get; set; }
}
