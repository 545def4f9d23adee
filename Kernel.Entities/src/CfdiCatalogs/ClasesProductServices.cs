/*
 * Describes a product-service class with code and name that sits under a group through id_group;
 * product-service records in turn point at these classes, so group, class and item form a chain.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class ClasesProductServices : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_class_product_service { get; set; }
        [Required]
        public int id_group { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_group")]
        public Groups? Group { get; set; }

    }
}
