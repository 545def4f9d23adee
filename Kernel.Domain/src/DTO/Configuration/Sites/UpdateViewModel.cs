/*
 * Sends a new name for the site given by id_mic_site.
 */
namespace Kernel.Domain.DTO.Configuration.Sites
{
    public class UpdateViewModel
    {
        public int id_mic_site { get; set; }
        public string name { get; set; }
    }
}
