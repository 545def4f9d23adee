/*
 * Declares create, update, delete and list for morphologies. Create and update share
 * MorphologyViewModel, and delete takes only id_morphology.
 */
using Kernel.Domain.DTO.Configuration.Micro.Morphologys;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IMorphologyService
    {
        Task Create(MorphologyViewModel model);
        Task Update(MorphologyViewModel model);
        Task Delete(int id_morphology);
        Task<List<MorphologyViewModel>> List();
    }
}
