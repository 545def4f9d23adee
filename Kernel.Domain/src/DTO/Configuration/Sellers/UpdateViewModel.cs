/*
 * Same fields as SellerViewModel keyed by id_seller, and unlike the create model it has no
 * Required checks.
 */
namespace Kernel.Domain.DTO.Configuration.Sellers
{
    public class UpdateViewModel
    {
        public int id_seller { get; set;}
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
    }
}
