/*
 * Catalog row holding an identifier and a text code.
 */
namespace Kernel.Entities.Configuration
{
    public class CfdiCancellations
    {
        public int id_cfdi_cancellation { get; set; }
        public string? code { get; set; }
    }
}
