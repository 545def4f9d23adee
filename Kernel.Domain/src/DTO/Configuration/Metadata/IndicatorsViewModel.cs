/*
 * Summary figures: decimal totals for ingress, egress and cancellations, which keep exact cents,
 * and integer counts of CFDI and cancellations.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Metadata
{
    public class IndicatorsViewModel
    {
        public decimal total_ingress { get; set; }
        public decimal total_egress { get; set; }
        public int count_cfdi { get; set; }
        public int count_cancellation { get; set; }
        public decimal total_cancellation { get; set; }
    }
}
