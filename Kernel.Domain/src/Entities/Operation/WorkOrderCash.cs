using Kernel.Data;
using Kernel.Domain.DTO.Configuration.WorkOrder;

namespace Kernel.Entities.Operation
{
    /// <summary>
    /// The dollar side of a branch's cash cut.
    /// </summary>
    public class WorkOrderCash
    {
        private readonly DbContextKernel _context;

        public WorkOrderCash(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// The sales billed in dollars at the branch from date_from to date_to (both days whole): one row per stamped,
        /// uncancelled USD invoice, its total (lines plus urgency and tax, less retentions) in dollars.
        /// </summary>
        public List<WorkOrderDetailCash> GetCashDolars(int id_branch, string date_from, string date_to)
        {
            DateTime from = DateTime.Parse(date_from).Date;
            DateTime to = DateTime.Parse(date_to).Date.AddDays(1);

            return _context.Invoice
                .Where(x => x.id_branch == id_branch && x.created_at >= from && x.created_at < to)
                .Where(x => x.is_stamped && x.date_cancellation == null && x.Coins.code == "USD")
                .Select(x => new WorkOrderDetailCash
                {
                    total = x.InvoiceDetails.Sum(d => d.price + d.price_urgent + d.price_tax - d.price_retentions)
                })
                .ToList();
        }
    }
}
