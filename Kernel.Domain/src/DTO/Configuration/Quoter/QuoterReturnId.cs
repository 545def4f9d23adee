/*
 * Id and code of a quote, the pair that identifies it.
 */
namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class QuoterReturnId
    {
        public int id_quoter { get; set; }
        public string code { get; set; }
    }
}
