/*
 * A join record pairing a CFDI use with a tax regime, each loaded through its own foreign key,
 * with the shared timestamps so that a pairing can be soft-deleted.
 */
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class TaxRegimeUseCfdi : ICreate, IUpdate, ISoftDelete
    {
        public int id_use_cfdi { get; set; }
        public int id_tax_regime { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_use_cfdi")]
        public UseCfdi? UseCfdi { get; set; }

        [ForeignKey("id_tax_regime")]
        public TaxRegime? TaxRegime { get; set; }

    }
}
