/*
 * Declares one asynchronous call that takes no arguments and returns the CompanyTurnViewModel
 * list.
 */
using Kernel.Domain.DTO.Configuration.CompanyTurn;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ICompanyTurnService
    {
        Task<List<CompanyTurnViewModel>> List();
    }
}
