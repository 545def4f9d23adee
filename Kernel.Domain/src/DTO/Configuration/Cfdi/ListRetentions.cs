/*
 * A withheld tax line made of a tax code and an optional amount.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi
{
    public class ListRetentions
    {
        public string impuesto { get; set; }
        public double? importe { get; set; }
    }
}
