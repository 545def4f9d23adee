/*
 * Declares asynchronous price upkeep, two paged listings per rate and a GetTimes list of
 * SelectItem entries.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPriceService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_price);
        /// <summary>
        /// List and ListPrice take the same arguments, rate id first, then pagination, then an
        /// optional search defaulting to null, but return different row types.
        /// </summary>
        Task<PageResult<PriceViewModel>> List(int id_rate, IPaginationUtility pagination, string search = null);
        Task Update(UpdateViewModel model);
        Task<List<SelectItem>> GetTimes();
        Task<PageResult<PriceDashboardViewModel>> ListPrice(int id_rate, IPaginationUtility pagination, string search = null);
    }
}
