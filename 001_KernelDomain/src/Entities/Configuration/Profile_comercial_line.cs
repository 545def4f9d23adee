using Kernel.Domain.DTO.Configuration.Profiles;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// A commercial line of an exam inside a package, priced for a branch (ProfileService.FindProfileId).
    /// </summary>
    public class Profile_comercial_line
    {
        public int id_commercial_line { get; set; }
        public string commercial_line_name { get; set; }
        public int? order { get; set; }
        public float percentage { get; set; }
        public float percentage_with_toma { get; set; }
        public float percentage_without_toma { get; set; }
        public string id_exam_line { get; set; }
        public bool is_profile { get; set; }
        public bool IndividualSale { get; set; }
        public string quotation { get; set; }
        public decimal price { get; set; }
        public decimal gross_utility { get; set; }
        public decimal gross_utility_porcentaje { get; set; }
        public decimal total_public_price { get; set; }
        public decimal total_productive_price { get; set; }
        public decimal total_income_price { get; set; }
        public PriceBranchViewModel Price { get; set; }
        public decimal discount_1002 { get; set; }
        public decimal discount_membership { get; set; }
    }
}
