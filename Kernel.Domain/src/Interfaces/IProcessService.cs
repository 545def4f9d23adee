/*
 * Declares the process catalog (create, update, delete and list of ProcessModel) and the links of
 * processes to sections and to exams, both written through a SectionProcessModel, plus listing the
 * users of a section.
 */
using Kernel.Domain.DTO.Configuration.Processes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IProcessService
    {
        Task Create(ProcessModel model);
        Task Delete(int id_process);
        Task<List<ProcessModel>> List();
        Task Update(ProcessModel model);
        Task SaveProccesInSection(SectionProcessModel model);
        Task<List<ProcessModel>> GetProccessInSection(int id_section, bool enable_reception);
        Task SaveOrUpdateProccesesInExam(SectionProcessModel model);
        Task<List<ProcessModel>> GetProccessInExam(int id_exam);
        Task<List<UserSectionViewModel>> GetUsersFromSection(int id_section);
    }
}
