/*
 * Declares three asynchronous lookups of app code methods; ListMethodsAvailables hands back Method
 * entities, while the other two return AppCodeMethodView rows keyed by an info analyte id or an
 * exam id.
 */
using Kernel.Domain.DTO.Configuration.AppCodeMethods;
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IAppCodeMethodService
    {
        Task<List<Method>> ListMethodsAvailables();
        Task<List<AppCodeMethodView>> ListFromInfoAnalyte(int id_info_analyte);
        Task<List<AppCodeMethodView>> ListFromExam(int id_exam);
    }
}
