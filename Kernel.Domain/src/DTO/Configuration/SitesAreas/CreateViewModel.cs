/*
 * Names a new area under the site given by id_mic_site.
 */
namespace Kernel.Domain.DTO.Configuration.SitesAreas
{
    public class CreateViewModel
    {
        public int id_mic_site { get; set; }
        public string name { get; set; }
    }
}
