/*
 * One area with its own id, the id of its site and its name.
 */
namespace Kernel.Domain.DTO.Configuration.SitesAreas
{
    public class SitesAreasViewModel
    {
        public int id_mic_site_area { get; set; }
        public int id_mic_site { get; set; }
        public string name { get; set; }
    }
}
