/*
 * An exam or profile line for invoicing, with nullable ids, name, code, and a decimal price and
 * discount.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderExamProfileInvoiceViewModel
    {
        public Nullable<int> id_work_order_exam { get; set; }
        public Nullable<int> id_work_order_profile { get; set; }
        public Nullable<int> id_exam { get; set; }
        public Nullable<int> id_profile { get; set; }
        public string? name_test { get; set; }
        public string? code_test { get; set; }
        /// <summary>
        /// The Column TypeName gives precision 18 and scale 2 for price and discount when mapped,
        /// two decimal places against the four in ListPayMethods.
        /// </summary>
        [Column(TypeName = "18,2")]
        public decimal price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal discount { get; set; }
    }
}
