/*
 * Pairs a company id with a logo file uploaded in a multipart form.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class CreateOrUpdateImages
    {
        public int id_company { get; set; }
        public IFormFile logo { get; set; }
    }
}
