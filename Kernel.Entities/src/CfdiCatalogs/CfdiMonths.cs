/*
 * Describes a month catalog record: a required code and name, an optional link to a periodicity,
 * and the creation, update and soft-delete timestamps required by the shared interfaces.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class CfdiMonths : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_month { get; set; }
        public int? id_periodicity { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Optional link, since id_periodicity may be null.
        /// </summary>
        [ForeignKey("id_periodicity")]
        public CfdiPeriodicity? CfdiPeriodicity { get; set; }

    }
}
