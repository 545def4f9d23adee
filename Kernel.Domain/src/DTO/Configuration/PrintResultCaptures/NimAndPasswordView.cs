/*
 * Holds nim, password and type strings, a doctor flag, and a nullable letter flag that may be left
 * unset.
 */
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class NimAndPasswordView
    {
        public string nim { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public bool doctor { get; set; }
        public bool? letter { get; set; }
    }
}
