/*
 * Maps a named area within a site, linking id_mic_site to the Sites entity from the Micro
 * namespace through the Site navigation. Only the area-to-site direction is declared here, and all
 * three of its own fields are Required.
 */
using Kernel.Entities.Configuration.Micro;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SitesAreas : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_mic_site_area { get; set; }
        [Required]
        public int id_mic_site { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_mic_site")]
        public Sites? Site { set; get; }

    }
}
