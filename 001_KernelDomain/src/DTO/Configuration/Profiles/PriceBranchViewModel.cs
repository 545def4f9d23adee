namespace Kernel.Domain.DTO.Configuration.Profiles
{
    /// <summary>
    /// Price breakdown of an exam on a commercial line of a branch.
    /// </summary>
    public class PriceBranchViewModel
    {
        public decimal price_public { get; set; }
        public decimal discount_seat { get; set; }
        public decimal fee_doctor { get; set; }
        public decimal price_special { get; set; }
        public decimal price_company { get; set; }
        public decimal price_external { get; set; }
    }
}
