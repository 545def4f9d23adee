/*
 * Input for creating a per-test profit percentage. The exam and profile ids are both nullable, so
 * this type does not require either one. Only percentage is marked Required.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class CreateViewModel
    {
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        [Required]
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }
    }
}
