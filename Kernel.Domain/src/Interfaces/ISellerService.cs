/*
 * Declares seller create, update, delete by id and list, with separate create and update models.
 */
using Kernel.Domain.DTO.Configuration.Sellers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISellerService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_seller);
        Task<List<SellerViewModel>> List();
        Task Update(UpdateViewModel model);
    }
}
