namespace Kernel.Domain.DTO.Security.Users
{
    /// <summary>
    /// User login credentials (Kernel.Domain.DTO.Configuration.Companies.LoginViewModel is the company one).
    /// </summary>
    public class LoginViewModel
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
