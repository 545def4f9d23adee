/*
 * Carries a work order payment id, pay method, user and branch ids, and the decimal
 * amount_liquided.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class LiquidedWorkOrderView
    {
            public int id_work_order_pay { get; set; }
            public int id_method_pay { get; set; }
            public int id_user { get; set; }
            public int id_branch { get; set; }
            public decimal amount_liquided {get; set; }
    }
}
