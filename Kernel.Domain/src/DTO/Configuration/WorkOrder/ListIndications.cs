/*
 * Indications for one exam, keyed by its code and exam name, each entry holding one
 * WorkOrderTestIndications text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListIndications
    {
        public string code { get; set; }
        public string name_exam { get; set; }
        public List<WorkOrderTestIndications> list_indications { get; set; }
    }
}
