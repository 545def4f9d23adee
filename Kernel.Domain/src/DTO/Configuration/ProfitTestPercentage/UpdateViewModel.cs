/*
 * Input for editing a per-test profit percentage: the row id, optional exam and profile ids, and a
 * required decimal percentage.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class UpdateViewModel
    {
        /// <summary>
        /// The id is a non-nullable int, so if it is left out it arrives as 0 and still passes
        /// Required.
        /// </summary>
        [Required]
        public int id_profit_test_percentage { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        [Required]
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }
    }
}
