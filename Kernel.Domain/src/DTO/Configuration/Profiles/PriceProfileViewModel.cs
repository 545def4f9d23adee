/*
 * A commercial name paired with a double price.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class PriceProfileViewModel
    {
        public string commercial_name { get; set; }
        public double price { get; set; }
    }
}
