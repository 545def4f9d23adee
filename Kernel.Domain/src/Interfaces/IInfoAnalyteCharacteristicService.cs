/*
 * Declares asynchronous upkeep of analytes and characteristics, which share one Delete keyed by
 * id_info_analyte, plus lists of each and of those tied to an exam or to its methods.
 */
using Kernel.Domain.DTO.Configuration.InfoAnalytes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IInfoAnalyteCharacteristicService
    {
        Task CreateAnalyte(CreateUpdateAnalyteViewModel model);
        /// <summary>
        /// Both update calls return a ResponseValidAnalyte and default valid_updated to false, so a
        /// caller must pass true explicitly to set it.
        /// </summary>
        Task<ResponseValidAnalyte> UpdateAnalyte(CreateUpdateAnalyteViewModel model, bool valid_updated = false);
        Task<List<InfoAnalyteCharacteristicView>> ListAnalytes();
        Task CreateCharacteristic(CreateUpdateCharacteristicViewModel model);
        Task<List<InfoAnalyteCharacteristicView>> ListCharacteristics();
        Task<ResponseValidAnalyte> UpdateCharacteristic(CreateUpdateCharacteristicViewModel model, bool valid_updated = false);
        Task<List<InfoAnalyteCharacteristicView>> ListFromExamMethods(int id_exam);
        Task<List<InfoAnalyteCharacteristicView>> ListFromExam(int id_exam);
        Task Delete(int id_info_analyte);
    }
}
