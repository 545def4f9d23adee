/*
 * Input for creating a profit percentage; the only field is the percentage, held as a decimal so
 * the value stays exact.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitPercentage
{
    public class CreateViewModel
    {
        [Required]
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }
    }
}
