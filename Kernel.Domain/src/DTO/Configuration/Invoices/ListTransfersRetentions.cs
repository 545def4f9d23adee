/*
 * One retention, with the same five fields, names and types as TransfersTaxes, so the two
 * serialize to the same shape.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices
{
    /// <summary>
    /// Retention of a concept line.
    /// </summary>
    public class ListTransfersRetentions
    {
        public double Base { get; set; }
        public string Impuesto { get; set; }
        public string TipoFactor { get; set; }
        public string TasaOCuota { get; set; }
        public double Importe { get; set; }
    }
}
