/*
 * A transferred tax line: base, tax, factor type, an optional rate or quota as a float, and the
 * amount.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi
{
    public class ListTranslates
    {
        public string translate_base { get; set; }
        public string impuesto { get; set; }
        public string tipo_factor { get; set; }
        public float? tasa_cuota { get; set; }
        public double importe { get; set; }
    }
}
