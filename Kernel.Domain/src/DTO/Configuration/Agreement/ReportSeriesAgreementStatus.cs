/*
 * One status chart series: a name, its decimal data points, the transaction type it covers and a
 * total.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ReportSeriesAgreementStatus
    {
        public string name { get; set; }
        public List<decimal> data { get; set; }
        public string type_transaction { get; set; }
        public decimal total { get; set; }
    }
}
