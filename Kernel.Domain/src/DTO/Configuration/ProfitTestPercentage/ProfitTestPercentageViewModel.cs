/*
 * Read model for a per-test profit percentage. It names the exam or profile through the nullable
 * id pair and adds the test's name and code for display.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class ProfitTestPercentageViewModel
    {
        public int id_profit_test_percentage { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public string name_test { get; set; }
        public string code_test { get; set; }
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }

    }
}
