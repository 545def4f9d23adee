using Kernel.Data;

namespace ApiLordario.Domain.Services
{
    /// <summary>
    /// The price id a work order was sold under, which ExamService.MobileCapture matches against the id_price
    /// of alert texts.
    /// </summary>
    public static class PriceByWorkOrder
    {
        public static int? GetPriceIdByWorkOrder(DbContextKernel context, int id_work_order) =>
            context.WorkOrder.Find(id_work_order)?.id_price;
    }
}
