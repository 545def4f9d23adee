/*
 * Declares storing profile prices for one profile, which answers an int, or from a list of exam
 * ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IProfilePriceService
    {
        Task<int> StorePriceProfile(int id_profile);
        Task StorePriceProfileByExams(List<int> ids_exam);
    }
}
