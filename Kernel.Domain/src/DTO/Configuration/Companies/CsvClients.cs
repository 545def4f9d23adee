/*
 * Wraps one uploaded file bound under the name csvClient.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class CsvClients
    {
        public IFormFile csvClient { get; set; }
    }
}
