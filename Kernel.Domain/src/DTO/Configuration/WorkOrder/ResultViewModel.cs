/*
 * Pairs a work order id with the name_pdf text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ResultViewModel
    {
        public string name_pdf { get; set; }
        public int id_work_order { get; set; }
    }
}
