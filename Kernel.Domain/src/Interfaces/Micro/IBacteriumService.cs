/*
 * Declares create, update, delete and list for bacteria, plus removing a bacterium from a captured
 * exam and validating bacteria from a ReleaseExam for a user.
 */
using Kernel.Domain.DTO.Configuration.Micro.Bacteriums;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IBacteriumService
    {
        Task Create(BacteriumViewModel model);
        Task Update(BacteriumViewModel model);
        Task Delete(int id_bacterium);
        Task<List<BacteriumViewModel>> List();
        /// <summary>
        /// Keyed by the pair id_work_order_exam and id_mic_bacterium, rather than the single id
        /// that Delete takes.
        /// </summary>
        Task DeleteBacteriumInCapture(int id_work_order_exam, int id_mic_bacterium);
        Task ValidateBacterium(ReleaseExam releaseExam, int id_user);
    }
}
