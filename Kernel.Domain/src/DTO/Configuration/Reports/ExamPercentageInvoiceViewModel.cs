/*
 * Chart data made of a list of decimal series values and a list of string labels.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Reports
{
    public class ExamPercentageInvoiceViewModel
    {
        public List<decimal> series { get; set; }
        public List<string> labels { get; set; }
    }
}
