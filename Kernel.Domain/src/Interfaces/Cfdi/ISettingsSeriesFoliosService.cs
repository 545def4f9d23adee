/*
 * Declares create, list, delete and update for series and folio settings. Listing is scoped to a
 * branch, while delete needs only id_invoice_settings.
 */
using Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Cfdi
{
    public interface ISettingsSeriesFoliosService
    {
        Task Create(CreateSettingsSeriesFoliosViewModel model);

        /// <summary>
        /// Only id_branch is required. id_type_document and status both default to null.
        /// </summary>
        Task<List<SettingsSeriesFoliosViewModel>> ListSettingsSeriesFolios(int id_branch,int? id_type_document=null,bool? status=null);

        Task Delete(int id_invoice_settings);

        Task UpdateSettingSeriesFolios(SettingsSeriesFoliosModel model);
    }
}
