/*
 * Carries a new printer point's name, username and password, with no validation.
 */
namespace Kernel.Domain.DTO.Configuration.PrinterPoints
{
    public class CreateViewModel
    {
        public string name { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
}
