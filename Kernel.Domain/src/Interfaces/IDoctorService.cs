/*
 * Declares asynchronous doctor operations: paged listing, create, update, delete, search by query,
 * lookup by id and a report over a date range.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Doctors;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IDoctorService
    {
        /// <summary>
        /// search and only_commercial_partner are optional and default to null; pagination arrives
        /// as an IPaginationUtility.
        /// </summary>
        Task<PageResult<DoctorViewModel>> List(IPaginationUtility pagination, string? search = null, bool? only_commercial_partner = null);
        Task<DoctorViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_doctor);
        Task<List<SearchDoctorViewModel>> SearchDoctor(string query);
        Task<DoctorViewModel> FindDoctorId(int id_doctor);
        /// <summary>
        /// The range bounds arrive as strings, not DateTime values.
        /// </summary>
        Task<DoctorInformation> ReportDoctors(string dateIni, string dateEnd);
    }
}
