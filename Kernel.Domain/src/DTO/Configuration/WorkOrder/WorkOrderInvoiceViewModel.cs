/*
 * Invoice data for a work order: order, patient and optional company ids, nim, patient name and
 * surnames, and its exam and profile lines with price and discount.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderInvoiceViewModel
    {
        public int id_work_order { get; set; }
        public int id_patient { get; set; }
        public int? id_company { get; set; }
        public string nim { get; set; }
        public string name { get; set; }
        public string? paternal_surname { get; set; }
        public string? maternal_surname { get; set; }
        public List<WorkOrderExamProfileInvoiceViewModel> ExamsProfiles { get; set; }
    }
}
