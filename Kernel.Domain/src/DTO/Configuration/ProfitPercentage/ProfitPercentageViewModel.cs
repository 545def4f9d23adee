/*
 * Read model that pairs a stored profit percentage's id with its decimal percentage value.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitPercentage
{
    public class ProfitPercentageViewModel
    {
        public int id_profit_percentage { get; set; } 
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }
    }
}
