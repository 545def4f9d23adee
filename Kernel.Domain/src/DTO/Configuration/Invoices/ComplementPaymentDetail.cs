using Kernel.Entities.Configuration;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Invoices
{
    /// <summary>
    /// One payment (Pago) of a payment complement, with the documents it pays.
    /// </summary>
    public class ComplementPaymentDetail
    {
        public string FechaPago { get; set; }
        public string FormaDePagoP { get; set; }
        public string MonedaP { get; set; }
        public string TipoCambioP { get; set; }
        public double Monto { get; set; }
        public int NumOperacion { get; set; }
        public List<ComplementPaymentRelatedDocs> DoctoRelacionado { get; set; }
        public ComplementPaymentsTaxesP ImpuestosP { get; set; }
    }
}
