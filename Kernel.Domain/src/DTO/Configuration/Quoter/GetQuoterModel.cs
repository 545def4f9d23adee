/*
 * Request for an existing quote by id, with flags for printing results and for emailing a given
 * client address.
 */
namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class GetQuoterModel
    {
        public int id_quoter { get; set; }
        public bool print_result { get; set; }
        public bool send_email { get; set; }
        public string email_client { get; set; }
    }
}
