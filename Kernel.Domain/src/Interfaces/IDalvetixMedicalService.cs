/*
 * Declares asynchronous lookups driven by a code string, a patient list and one patient's filtered
 * work orders, plus a laboratory PDF requested with a NimPasswordView and returned as a string.
 */
using Kernel.Domain.DTO.Apis.DalvetixMedicalApi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IDalvetixMedicalService
    {
        Task<List<ListPatientTemp>> List(string code);
        Task<List<ListFilterWorkOrderPatient>> ListFilter(int id_patient, string code);
        Task<string> DownloadLaboratoryPDF(NimPasswordView model);
    }
}
