/*
 * Declares subsection create, update, delete by id and list, plus the subsections related to a
 * given section.
 */
using Kernel.Domain.DTO.Configuration.SubSection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISubSectionService
    {
        Task Create(CreateViewModel model);
        Task Delete(int id_subsection);
        Task<List<SubSectionViewModel>> List();
        Task<List<SubSectionToViewModel>> GetRelationSubsection(int id_section);
        Task Update(UpdateViewModel model);
    }
}
