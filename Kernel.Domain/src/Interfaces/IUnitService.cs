/*
 * Declares create, list, update and delete for units. Create returns a ResultCreateUnitViewModel,
 * and Delete takes only id_unit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Units;

namespace Kernel.Domain.Interfaces
{
    public interface IUnitService
    {
        Task<ResultCreateUnitViewModel> Create(CreateViewModel model);
        Task<List<UnitViewModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_unit);
    }
}
