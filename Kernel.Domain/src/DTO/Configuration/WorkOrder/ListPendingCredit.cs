/*
 * A pending-credit row: a decimal deposit amount, the fech text, the patient and name_patient
 * texts, and the nim.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListPendingCredit
    {
        public decimal amount_deposit { get; set; }
        public string? fech { get; set; }
        public string? patient { get; set; }
        public string? name_patient { get; set; }
        public string? nim { get; set; }
    }
}
