/*
 * Declares list, create, update and delete for precoded text types. Only Create returns a value,
 * the created view model.
 */
using Kernel.Domain.DTO.Configuration.TypePrecodedTexts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITypePrecodedTextService
    {
        Task<List<TypePrecodedTextViewModel>> List();
        Task<TypePrecodedTextViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_type_precoded_text);
    }
}
