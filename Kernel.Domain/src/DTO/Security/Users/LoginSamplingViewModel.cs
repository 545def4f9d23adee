namespace Kernel.Domain.DTO.Security.Users
{
    /// <summary>
    /// Login credentials of the sampling, tracking and send-sample logins.
    /// </summary>
    public class LoginSamplingViewModel
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
