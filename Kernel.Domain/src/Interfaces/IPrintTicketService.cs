/*
 * Declares four asynchronous builders of ticket and sticker output, each returning a string for a
 * work order id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPrintTicketService
    {
        Task<string> makeTicket(int id_work_order);
        /// <summary>
        /// ids_exams defaults to null and is_pos to false.
        /// </summary>
        Task<string> printStickers(int id_work_order, List<int> ids_exams = null, bool is_pos = false);
        Task<string> printStickersWOUpdate(int id_work_order);
        Task<string> makeTicketWOUpdate(int id_work_order);
    }
}
