/*
 * Stores one tax retention on an invoice as an optional tax text and an optional amount, so either
 * can be null. The Cfdi navigation is nullable, although id_cfdi is a required int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class CfdiRetentions: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cfdi_retention { get; set; }
        [Required]
        public int id_cfdi { get; set; }
        public string? tax { get; set; }
        public double? amount { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_cfdi")]
        public Cfdi? Cfdi { get; set; }
    }
}
