/*
 * Holds a single uploaded form file under the name csv_file.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Machine
{
    public class UploadCsvModel
    {
        public IFormFile csv_file { get; set; }
    }
}
