/*
 * Updates an area by its id, carrying the site id and the name.
 */
namespace Kernel.Domain.DTO.Configuration.SitesAreas
{
    public class UpdateViewModel
    {
        public int id_mic_site_area { get; set; }
        public int id_mic_site { get; set; }
        public string name { get; set; }
    }
}
