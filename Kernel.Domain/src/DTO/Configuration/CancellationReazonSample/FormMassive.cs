/*
 * Wraps a single uploaded file posted in a form under the name file.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.CancellationReazonSample
{
    public class FormMassive
    {
        public IFormFile file { get; set; }
    }
}
