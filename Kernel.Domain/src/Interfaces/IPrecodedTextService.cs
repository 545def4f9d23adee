/*
 * Declares asynchronous upkeep of precoded texts, their listings by type or analyte, their order
 * within a type, and their availability.
 */
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPrecodedTextService
    {
        Task<List<PrecodedTextViewModel>> List();
        Task<List<PrecodedTextViewModel>> GetFromTypePrecodedText(int id_type_precoded_text);
        Task<PrecodedTextViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_precoded_text);
        /// <summary>
        /// ListOrderPrecodedText and UpdateListOrderPrecodedText share the ChangeOrderPrecodedText
        /// element type and the type id, so a caller can read an order, change it and write it
        /// back.
        /// </summary>
        Task<List<ChangeOrderPrecodedText>> ListOrderPrecodedText(int id_type_precoded_text);
        Task UpdateListOrderPrecodedText(int id_type_precoded_text, List<ChangeOrderPrecodedText> model);
        Task CreateOrUpdateAvailables(CreateOrUpdateAvailable model);
        Task<List<PrecodedTextViewModel>> ListPrecodedTextFromAnalyte(int id_analyte);
    }
}
