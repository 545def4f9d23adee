/*
 * Declares micro sample type create answering the stored view, list, update, delete by id, and a
 * search by query text.
 */
using Kernel.Domain.DTO.Configuration.TypeSamples;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ITypeSamplesService
    {
        Task<TypeSamplesViewModel> Create(CreateViewModel model);
        Task<List<TypeSamplesViewModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_mic_type_sample);
        Task<List<SearchTypeSample>> SearchTypeSample(string query);
    }
}
