/*
 * A work order with required patient and branch ids, nullable company and priority ids, display
 * names, an integer priority, and its sections and exam views.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderViewModel
    {
        [Required]
        public int id_work_order { get; set; }
        [Required]
        public int id_patient { get; set; }
        [Required]
        public int id_branch { get; set; }
        /// <summary>
        /// The company and priority ids are nullable, while priority is a plain int that becomes 0
        /// when unset.
        /// </summary>
        public Nullable<int> id_company { get; set; }
        public Nullable<int> id_work_order_priority { get; set; }
        public string? name_patient { get; set; }
        public string? name_branch { get; set; }
        public string? name_company { get; set; }
        public string? name_priority { get; set; }
        public int priority { get; set; }
        public List<ListSections> listSections { get; set; }
        public List<ListExamViewModel> listExamView { get; set; }
    }
}
