/*
 * Pairs a work order id with its nim text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListWorkOrderByCompany
    {
        public int id_work_order { get; set; }
        public string nim_work_order { get; set; }
    }
}
