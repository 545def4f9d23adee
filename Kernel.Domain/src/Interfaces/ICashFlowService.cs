/*
 * Declares cash-flow recording and printing; Create and CreateGlobal take a user id besides the
 * model and yield an int, while the two print calls yield a string.
 */
using Kernel.Domain.DTO.Configuration.CashFlow;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ICashFlowService
    {
        Task<int> Create(CreateViewModel model, int id_user);
        Task<int> CreateGlobal(CreateViewModelGlobal model, int id_user);
        Task<string> PrintTicket(int id_cash_flow);
        Task<string> PrintCashClosing(PrintCashClosingViewModel model);
    }
}
