/*
 * A username paired with a code, as one login request.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class LoginDFAViewModel
    {
        public string username { get; set; }
        public string code { get; set; }
    }
}
