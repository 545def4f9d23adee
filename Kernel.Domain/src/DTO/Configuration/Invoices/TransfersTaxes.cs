namespace Kernel.Domain.DTO.Configuration.Invoices
{
    /// <summary>
    /// Transferred tax (traslado) of a concept or of the invoice header.
    /// </summary>
    public class TransfersTaxes
    {
        public double Base { get; set; }
        public string Impuesto { get; set; }
        public string TipoFactor { get; set; }
        public string TasaOCuota { get; set; }
        public double Importe { get; set; }
    }
}
