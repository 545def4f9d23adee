/*
 * Describes a product or service catalog record identified by code and name, which must belong to
 * one product-service class through id_class_product_service, plus the shared timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class CfdiProductsServices : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_product_service { get; set; }
        [Required]
        public int id_class_product_service { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// The key is non-nullable, so each record names a class.
        /// </summary>
        [ForeignKey("id_class_product_service")]
        public ClasesProductServices? ClasesProductServices { get; set; }

    }
}
