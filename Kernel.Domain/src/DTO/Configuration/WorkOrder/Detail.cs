/*
 * Identifies one cash flow record by id together with its branch id.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class Detail
    {
        public int id_cash_flow { get; set; }
        public int id_branch { get; set; }
    }
}
