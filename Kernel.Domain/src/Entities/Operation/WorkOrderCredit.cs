using Kernel.Data;
using Kernel.Domain.Utilities;

namespace Kernel.Entities.Operation
{
    /// <summary>
    /// The credit side of a branch's cash cut: what was charged on credit and is still open.
    /// </summary>
    public class WorkOrderCredit
    {
        private readonly DbContextKernel _context;

        public WorkOrderCredit(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// One row per open credit payment ("CREDITO", not fully paid) taken at the branch from date_from to date_to
        /// (both days whole), leaving out cancelled orders; amounts are in pesos.
        /// </summary>
        public List<WorkOrderDetailCredit> GetCredit(int id_branch, string date_from, string date_to)
        {
            DateTime from = DateTime.Parse(date_from).Date;
            DateTime to = DateTime.Parse(date_to).Date.AddDays(1);

            return _context.WorkOrderPayments
                .Where(x => x.id_branch == id_branch && x.created_at >= from && x.created_at < to)
                .Where(x => x.PayMethod.name == "CREDITO" && !x.fully_paid)
                .Where(x => x.WorkOrder.id_estatus_order != (int)EnumStatusWorkOrder.cancelado)
                .Select(x => x.amount)
                .ToList()
                .Select(amount => new WorkOrderDetailCredit { total = amount.ToString(), currency = "MXN", nationality = "NACIONAL" })
                .ToList();
        }
    }
}
