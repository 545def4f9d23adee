/*
 * Pairs a CSV file uploaded in a form with an integer type.
 */
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class UploadCsv
    {
        public int type { get; set; }

        public IFormFile csvFile { get; set; }
    }
}
