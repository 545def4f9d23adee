/*
 * Related-document node listed in ComplementPaymentDetail.DoctoRelacionado; ImpuestosDR nests the
 * taxes of that document.
 */
using Kernel.Domain.DTO.Configuration.Invoices;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Invoice paid by a payment complement (DoctoRelacionado); amounts travel as strings.
    /// </summary>
    public class ComplementPaymentRelatedDocs
    {
        public string IdDocumento { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public string MonedaDR { get; set; }
        /// <summary>
        /// EquivalenciaDR is the only numeric field here and is an int, so it can hold no
        /// fractional equivalence.
        /// </summary>
        public int EquivalenciaDR { get; set; }
        public string NumParcialidad { get; set; }
        public string ImpSaldoAnt { get; set; }
        public string ImpPagado { get; set; }
        public string ImpSaldoInsoluto { get; set; }
        public string ObjetoImpDR { get; set; }
        public ComplementTaxesDR ImpuestosDR { get; set; }
    }
}
