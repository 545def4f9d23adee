/*
 * Wraps a single uploaded medical_order file, bound from a multipart form as IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class FilesPatientViewModel
    {
        public IFormFile medical_order { get; set; }
    }
}
