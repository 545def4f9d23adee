/*
 * Carries a user id, a password string and a special discount id together.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class GetInformationModel
    {
        public int id_user { get; set; }
        public string password { get; set; }
        public int id_special_discount { get; set; }
    }
}
