/*
 * A named entry tagged with a type string, for lines and branches.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommercialLineAndBranchViewModel
    {
        public string name { get; set; }
        public string type { get; set; }
    }
}
