/*
 * Declares list, create, update and delete for transports. Create and update share TransportView,
 * and delete takes only an id.
 */
using Kernel.Domain.DTO.Configuration.Transports;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITransportService
    {
        Task<List<TransportView>> List();
        Task Create(TransportView model);
        Task Update(TransportView model);
        Task Delete(int id_type_transport);
    }
}
