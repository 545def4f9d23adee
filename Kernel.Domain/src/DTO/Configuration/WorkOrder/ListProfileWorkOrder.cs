/*
 * A profile ordered on a work order: its ids, specimen origin, names, decimal price, urgency, and
 * the exams it contains.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListProfileWorkOrder
    {
        public int id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public int id_specimen_origin { get; set; }
        public string? name_specimen_origin { get; set; }
        public string? name_profile { get; set; }
        public string? name { get; set; }
        /// <summary>
        /// The Column TypeName gives precision 18 and scale 4 for price when the class is mapped to
        /// a table.
        /// </summary>
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        /// <summary>
        /// is_urgent is nullable, so null is a state separate from false.
        /// </summary>
        public bool? is_urgent { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
        public Nullable<int> id_work_order { get; set; }
    }
}
