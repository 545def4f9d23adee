/*
 * Declares sampling operations: creating and listing samplings, listing sampling items, saving and
 * reading an exam's sampling, reading a profile's samplings as a list, and scanning a sample by
 * NIM.
 */
using Kernel.Domain.DTO.Configuration.Samplings;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISamplingService
    {
        Task Create(SamplingView model);
        Task<List<SamplingView>> ListSamplings();
        Task<List<SamplingItemView>> ListSamplingItems();
        Task SaveSamplingFromExam(SamplingExamViewModel model);
        Task<SamplingExamViewModel> GetSamplingFromExam(int id_exam);
        Task<List<SamplingExamViewModel>> GetSamplingFromProfile(int id_profile);
        Task ScanSample(string nim);
    }
}
