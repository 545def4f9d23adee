/*
 * Holds numbering settings for a document type: code, series, initial folio, optional final folio
 * and a default flag, optionally tied to a commercial line and a branch.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class InvoiceSettings : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_invoice_settings { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        [Required]
        public int id_type_document { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string serie { get; set; }
        [Required]
        public int initial_folio { get; set; }
        /// <summary>
        /// Null leaves the folio range without an upper end.
        /// </summary>
        public int? final_folio { get; set; }
        [Required]
        public bool is_default { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_commercial_line")]
        public CommercialLine? CommercialLine{ get; set; }

        [ForeignKey("id_type_document")]
        public TypeDocument? TypeDocument { get; set; }

        /// <summary>
        /// The branch and commercial line keys are nullable, so both links are optional; only the
        /// document type is required.
        /// </summary>
        [ForeignKey("id_branch")]
        public Branch? Branch { get; set; }
    }
}
