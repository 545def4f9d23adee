/*
 * Describes a periodicity catalog record with an id, a required code and name, and the timestamps;
 * month records point to it through their id_periodicity key.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class CfdiPeriodicity : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_periodicity { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
