/*
 * Creates a production cost for an exam. Column only adds schema metadata and has no effect on
 * validation or binding.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExamProductionCost
{
    public class CreateViewModel
    {
        [Required]
        public int id_exam { get; set; }

        [Required]
        [Column(TypeName = "18,4")]
        public decimal cost { get; set; }
    }
}
