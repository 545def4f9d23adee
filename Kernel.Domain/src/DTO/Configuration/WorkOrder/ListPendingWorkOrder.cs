/*
 * Row for a pending work order: branch, order, patient, status and user ids, the company id and
 * name, display text for patient, branch, income type, membership and the two fech fields, and
 * flags for partial results and payment.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListPendingWorkOrder
    {
        public int branch  { get; set; }
        public string? nim { get; set; }
        public int id_work_order { get; set; }
        /// <summary>
        /// The patient and company ids are nullable, so a row can carry neither; the non-nullable
        /// ints such as gender become 0 when unset.
        /// </summary>
        public Nullable<int> id_patient { get; set; }
        public string? name_patient { get; set; }
        public string? income_type { get; set; }
        public string? admision_date { get; set; }
        public string? name_branch { get; set; } 
        public string? membership { get; set; }
        public string? fech { get; set; }
        public int id_estatus_order { get; set; }
        public bool is_parcial { get; set; }
        public int gender { get; set; }
        public string? fechAndDate { get; set; }
        public bool paid { get; set; }
        public Nullable<int> id_company { get; set; }
        public string? name_company { get; set; }
        public int id_user { get; set; }
        
    }
}
