/*
 * ASP.NET Core binds csvFile from a multipart form upload whose field name matches it.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class UploadProfilesCsv
    {
        public IFormFile csvFile { get; set; }
    }
}
