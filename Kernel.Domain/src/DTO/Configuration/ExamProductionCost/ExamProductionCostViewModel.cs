/*
 * A production cost of an exam that is valid from a given date. to is nullable, so a period can be
 * stored without an end date.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExamProductionCost
{
    public class ExamProductionCostViewModel
    {

        public int id_exam_production_cost { get; set; }
        public int id_exam { get; set; }

        [Column(TypeName = "18,4")]
        public decimal cost { get; set; }

        public DateTime from { get; set; }

        public DateTime? to { get; set; }
    }
}
