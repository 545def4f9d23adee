/*
 * One site id together with its name.
 */
namespace Kernel.Domain.DTO.Configuration.Sites
{
    public class SitesViewModel
    {
        public int id_mic_site { get; set; }
        public string name { get; set; }
    }
}
