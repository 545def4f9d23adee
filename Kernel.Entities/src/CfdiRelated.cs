/*
 * Records one relation from an invoice to another, with a required type_relation text. The related
 * invoice is kept only as the uuid_related string, not as a foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class CfdiRelated: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cfdi_related { get; set; }
        [Required]
        public int id_cfdi { get; set; }
        [Required]
        public string type_relation { get; set; }
        [Required]
        public string uuid_related { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_cfdi")]
        public Cfdi? Cfdi { get; set; }
    }
}
