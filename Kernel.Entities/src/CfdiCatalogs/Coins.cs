/*
 * Describes a currency catalog record with a required code and name, an optional icon, and the
 * shared timestamps.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class Coins : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_coin { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        /// <summary>
        /// Plain int with no validation, so a missing value reads as zero.
        /// </summary>
        public int decimals { get; set; }
        public string? icon { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set;}
    }
}
