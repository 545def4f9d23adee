/*
 * Declares asynchronous material maintenance: Create takes a CreateMaterialViewModel, Update the
 * full MaterialViewModel, Delete an id, and List no arguments.
 */
using Kernel.Domain.DTO.Configuration.Materials;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IMaterialService
    {
        Task Create(CreateMaterialViewModel model);
        Task Delete(int id_material);
        Task<List<MaterialViewModel>> List();
        Task Update(MaterialViewModel model);
    }
}
