/*
 * Declares create, list, update and delete for unit conversions, a lookup of units linked from a
 * source unit, and two ConvertUnit overloads.
 */
using Kernel.Domain.DTO.Configuration.UnitConversions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IUnitConversionService
    {
        Task<ResultCreateUnitConversionViewModel> Create(CreateViewModel model);
        /// <summary>
        /// This overload takes no value and returns a bool.
        /// </summary>
        Task<bool> ConvertUnit(int id_unit_from, int id_unit_to);
        Task<List<UnitConversionViewModel>> List();
        Task<List<UnitToViewModel>> GetLinkedUnits(int id_unit_from);
        Task Update(UpdateViewModel model);
        Task Delete(int id_unit_conversion);

        /// <summary>
        /// This overload adds a value and returns a double. The third argument selects it over the
        /// bool overload.
        /// </summary>
        Task<double> ConvertUnit(int id_unit_from, int id_unit_to, double value);
    }
}
