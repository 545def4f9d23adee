/*
 * Declares create, update, delete and list for thermometers. Create takes
 * CreateThermometerViewModel, while Update takes the full ThermometerViewModel.
 */
using Kernel.Domain.DTO.Configuration.Micro.Thermometers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IThermometerService
    {
        Task Create(CreateThermometerViewModel model);
        Task Update(ThermometerViewModel model);
        Task Delete(int id_thermometer); 
        Task<List<ThermometerViewModel>> List();
    }
}
