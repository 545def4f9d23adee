/*
 * One cash flow line: an integer nim, the person's name and paternal surname, the pay method and
 * its decimal amout.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListDetailCashFlowNim
    {
        public int nim { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string pay_method { get; set; }
        public decimal amout { get; set; }
    }
}
