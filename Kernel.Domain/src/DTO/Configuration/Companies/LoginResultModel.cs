/*
 * Login response with a message, a token, the user name and the company id.
 */
using System.Web;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class LoginResultModel
    {
        public string msg { get; set; }
        public string token { get; set; }
        public string username { get; set; }
        public int id_company { get; set; }
    }
}
