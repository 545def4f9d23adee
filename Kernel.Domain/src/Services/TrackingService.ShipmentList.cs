using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Trackings;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Net.Mail;
using Kernel.Domain.Exceptions;

namespace Kernel.Domain.Services
{
    public partial class TrackingService : ITrackingService
    {
        /// <summary>
        /// Lists every tracking entry recorded for one shipment, joined to its status name; an
        /// unknown id yields an empty list with success still true.
        /// </summary>
        public async Task<ResponseViewModel> ListBySend(int idSend)
        {
            try
            {
                return new ResponseViewModel()
                {
                    value = await _context.Trackings.Where(t => t.id_send == idSend).Select(item => new TrackingViewList()
                    {
                        id_send = item.id_send,
                        id_status = item.id_status,
                        name_status = item.Status.name,
                        name = item.name,
                        description = item.description,
                        created_by_user = item.created_by_user,
                        created_at = item.created_at
                    }).ToListAsync(),
                    success = true,
                    error = false,
                    authorization = true
                };
            }
            catch (Exception ex)
            {

                // Rethrowing with "throw ex" resets the stack trace, so callers see this line as
                // the origin of any query failure.
                throw ex;
            }
        }
    }
}
