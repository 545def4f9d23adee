/*
 * Carries the quoter, commercial line and branch ids, the chosen payment methods as ListPayMethods
 * items, and a decimal iva value.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class CreateMicroModel
    {
        public int id_quoter { get; set; }
        public int id_commercial_line { get; set; }
        public int id_branch { get; set; }
        public List<ListPayMethods> listPayMethods { get; set; }
        public decimal iva { get; set; }
    }
}
