/*
 * Upload request that binds an imaging file as an IFormFile from a multipart form to a work order
 * and exam.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class saveCaptureImagenology
    {
        public int id_work_order { get; set; }
        public int id_exam { get; set; }
        public IFormFile capture { get; set; }
    }
}
