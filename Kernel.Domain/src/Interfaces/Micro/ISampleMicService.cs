/*
 * Declares create, list, update and delete for micro samples, plus a text search. Create returns
 * the new SampleMicViewModel, while Update takes UpdateMicViewModel.
 */
using Kernel.Domain.DTO.Configuration.Micro.SampleMic;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface ISampleMicService
    {
        Task<SampleMicViewModel> Create(CreateViewModel model);
        Task<List<SampleMicViewModel>> List();
        Task Update(UpdateMicViewModel model);
        Task Delete(int id_mic_sample);
        Task<List<SearchSampleMic>> SearchSampleMic(string query);

    }
}
