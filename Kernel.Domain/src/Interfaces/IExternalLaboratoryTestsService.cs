/*
 * Declares asynchronous upkeep of external laboratory tests; creation and update take lists, so
 * many tests go in one call, while the two deletes each take a single id.
 */
using Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IExternalLaboratoryTestsService
    {
        Task CreateExternalLaboratoryTest(List<CreateViewModel> model);
        Task Delete(int id_external_laboratory_test);
        /// <summary>
        /// Keyed by a reception id, separate from the test id Delete uses.
        /// </summary>
        Task DeleteReceptions(int id_external_laboratory_test_reception);
        Task<List<ListExternalLaboratoryTest>> ListExternalLaboratoryTests(int id_external_laboratory);
        Task UpdateExternalLaboratoryTest(List<UpdateExternalLaboratoryTests> model);
    }
}
