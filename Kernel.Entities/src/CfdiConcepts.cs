/*
 * Stores one line item of an invoice, with quantity, product and unit keys, description, unit
 * price, amount and discount, all tied to a required id_cfdi.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class CfdiConcepts: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_cfdi_concept { get; set; }
        [Required]
        public int id_cfdi { get; set; }
        /// <summary>
        /// quantity is a float while the money fields are doubles, so large quantities lose
        /// precision; for example, 1234567.8 is not stored exactly.
        /// </summary>
        public float quantity { get; set; }
        public string? service_product_key { get; set; }
        public string? identification_number { get; set; }
        public string? unit_key { get; set; }
        public string? unit { get; set; }
        public string? description { get; set; }
        public double unit_price { get; set; }
        public double amount { get; set; }
        public double discount { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_cfdi")]
        public Cfdi? Cfdi { get; set; }
    }
}
