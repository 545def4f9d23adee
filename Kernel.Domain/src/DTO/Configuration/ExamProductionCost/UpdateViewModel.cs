/*
 * Updates the cost in the production cost record id_exam_production_cost for an exam.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExamProductionCost
{
    public class UpdateViewModel
    {
        public int id_exam_production_cost { get; set; }
        public int id_exam { get; set; }

        [Column(TypeName = "18,4")]
        public decimal cost { get; set; }
    }
}
