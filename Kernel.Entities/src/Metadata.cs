/*
 * Maps a document's metadata keyed by uuid: issuer and receiver RFC and names, and creation and
 * certification dates. It also holds a total, cfdi_type, a status flag, reception_type and an
 * optional cancellation_date. No navigations are declared, so every value is held on the row
 * itself.
 */
using Kernel.Entities.Configuration;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Metadata : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_metadata { get; set; }
        [Required]
        public string uuid { get; set; }
        [Required]
        public string rfc_issuing { get; set; }
        [Required]
        public string rfc_receiver { get; set; }
        public string name_issuing { get; set; }
        public string name_receiver { get; set; }
        [Required]
        public DateTime creation_date { get; set; }
        [Required]
        public DateTime certification_date { get; set; }
        /// <summary>
        /// decimal(18,2) keeps two places after the point, so a total of 1234.567 is stored as
        /// 1234.57 in that column.
        /// </summary>
        [Column(TypeName = "decimal(18,2)"), Required]
        public decimal total { get; set; }
        [Required]
        public string cfdi_type { get; set; }
        [Required]
        public bool status { get; set; }
        [Required]
        public string reception_type { get; set; }
        public DateTime? cancellation_date { set; get; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
    }
}
