/*
 * Declares creating a profit percentage, which answers its detail view, and listing them as one
 * ProfitPercentageViewModel rather than a list.
 */
using Kernel.Domain.DTO.Configuration.ProfitPercentage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IProfitPercentageService
    {
        Task<DetailViewModel> Create(CreateViewModel model);
        Task<ProfitPercentageViewModel> List();
    }
}
