/*
 * Section payloads keyed by the required external section id. Create sends a name and an
 * abbreviation, and the list shape reports status as a bool. The status and full updates send
 * status_section as a string.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Apis.SectionaApi
{
    public class CreateViewModelApi
    {
        [Required]
        public int id_dalvetix_section { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
    }

    public class ListSectionApi
    {
        /// <summary>
        /// The external id is nullable here, unlike the required id in the request shapes.
        /// </summary>
        public int? id_dalvetix_section { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool status_section { get; set; }
    }

    public class UpdateStatusApi
    {
        [Required]
        public int id_dalvetix_section { get; set; }
        public string status_section { get; set; }
    }

    public class UpdateViewModelApi
    {
        [Required]
        public int id_dalvetix_section { get; set; }
        public string name { get; set; }
        public string? abbreviation { get; set; }
        public string status_section { get; set; }
    }
}
