/*
 * One company in a status report: id, name and an alert flag, with PascalCase names unlike the
 * other DTOs here.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class ReportCompanyStatusViewModel
    {
        [Required]
        public int IdCompany { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public bool Alert { get; set; }
    }
}
