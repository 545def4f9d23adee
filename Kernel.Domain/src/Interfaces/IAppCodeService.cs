/*
 * Declares asynchronous app code operations: listing, creating, updating and deleting codes, plus
 * lookups by machine model, by exam, by patient and by app code. Create and Update both take an
 * AppCodeView, while UpdateCodeApp takes its own UpdateAppCodeView.
 */
using Kernel.Domain.DTO.Configuration.AppCodes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IAppCodeService
    {
        Task<List<AppCodeListView>> ListAnalytes();
        Task Create(AppCodeView model);
        Task Update(AppCodeView model);
        Task Delete(int id_app_code);
        Task<List<AppCodesInterfaz>> ListInterfaceAppCodes(int id_machine_model);
        Task UpdateCodeApp(UpdateAppCodeView model);
        Task<List<ListAppCodesExams>> ListAppCodesExam(List<GetListAppCodes> listAppCodes);
        Task<ResponseViewAppCodePatient> ListAppCodeByPatient(ModelAppCodeByNim model);
        /// <summary>
        /// The request and result types here come from the DTO.Apis namespace rather than the
        /// imported AppCodes one.
        /// </summary>
        Task<DTO.Apis.ListToExamByAppCodes> ListExamsByAppCode(DTO.Apis.AppCodesApi.ModelViewByAppCode model);
    }
}
