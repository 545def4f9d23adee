/*
 * Declares the profile operations: list, read by id, create, update and delete, searches of
 * profiles with their exams or supplies, reading and removing a profile exam, validation and CSV
 * upload, prices by rate, and client lookup.
 */
using Kernel.Domain.DTO.Configuration.Profiles;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IProfileService
    {
        Task<List<ProfileViewModel>> List();
        Task<ProfileViewModelById> ListProfileById(int id_profile);
        Task<ProfileViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_profile);
        /// <summary>
        /// isWorkOrder defaults to false, and ListProfileSupplies below takes the same optional
        /// flag.
        /// </summary>
        Task<List<SearchProfileExam>> ListProfileExam(string query, bool isWorkOrder = false);
        Task<List<SearchProfileSupplies>> ListProfileSupplies(string query, bool isWorkOrder = false);
        Task<ProfileExamViewModel> FindProfileExamFromIdType(int id_profile_exam, string type);
        Task DeleteExamProfile(int id_profile, int id_profile_exam);
        Task<List<SearchProfile>> ListProfile(string query);
        Task<string> ProfileValidation(int id_profile, int id_commercial_line);
        Task UploadProfileCsv(UploadProfilesCsv model);
        Task<List<ListPricesByRates>> getPriceFromRates(int id_profile);
        Task<string> RecorteCadena(string numero, int id_analyte);
        Task<List<SearchProfileExamCode>> ListProfileExamCode(string query);
        /// <summary>
        /// Every id and validation_strict must be passed; only available_common_discount has a
        /// default, true.
        /// </summary>
        Task<FindProfileViewModel> FindClient(int id_profile, int id_commercial_line, int id_branch, int id_company, int id_doctor, int id_patient, bool validation_strict, bool available_common_discount = true);
        Task<List<ProfileViewModel>> ListProfilesWithExams();
    }
}
