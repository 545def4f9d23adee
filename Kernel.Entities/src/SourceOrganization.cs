using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// The only record here without creation, update and soft-delete times, so deletes remove the
    /// row.
    /// </summary>
    public class SourceOrganization
    {
        public int id { get; set; }
        [Required]
        public string copyright_id { get; set; }
        public string name { get; set; }
        public string copyright { get; set; }
        public string url { get; set; }
    }
}
