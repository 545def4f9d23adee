using System;

namespace Kernel.Domain.Interfaces
{
    /// <summary>
    /// Makes work order numbers per branch and date.
    /// </summary>
    public interface IWorkOrderDayService
    {
        /// <summary>
        /// Synchronous, unlike the other services, and returns the number as a string.
        /// </summary>
        string MakeNumberWorkOrder(int id_branch, DateTime date);
    }
}
