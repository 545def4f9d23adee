/*
 * Declares asynchronous patient operations: create, update, short and tax-data updates, delete,
 * lookups, searches, filters and a membership update that takes no arguments.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Patients;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPatientService
    {
        Task<DetailViewModel> Create(CreateViewModel model);
        Task Delete(int id_patient);
        Task<List<PatientViewModel>> List();
        /// <summary>
        /// Each filter after pagination is optional and defaults to null, so a caller sets only the
        /// ones it needs.
        /// </summary>
        Task<PageResult<PatientViewModel>> ListPatient(IPaginationUtility pagination, string? search = null, string curp = null, string name = null, string phone = null, string email = null, bool? membership = null);
        Task<List<SearchPatientViewModel>> SearchList(string query);
        Task Update(UpdateViewModel model);
        Task UpdateShort(UpdateShortViewModel model);
        /// <summary>
        /// unique_uuid is optional and defaults to null; the patient id is always required.
        /// </summary>
        Task<FindPatientViewModel> FindPatientId(int id_patient, string unique_uuid = null);
        Task<List<PatientViewModel>> FilterPatients(FilterPatientViewModel model);
        Task UpdateMembership();
        /// <summary>
        /// Returns a ResponseViewModel, unlike Update and UpdateShort, which return no result.
        /// </summary>
        Task<ResponseViewModel> UpdateTaxInformation(UpdateTaxDataModel model);
    }
}
