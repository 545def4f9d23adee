/*
 * Describes a group catalog record with a name and a required id_division, plus the shared
 * timestamps; it carries no code field.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class Groups : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_group { get; set; }
        [Required]
        public int id_division { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set;}
    }
}
