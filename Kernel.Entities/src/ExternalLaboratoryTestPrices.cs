/*
 * Maps a price row for one external laboratory test to the database through Entity Framework
 * attributes. The row holds a price, a from/to window and optional days_of_week text.
 * id_external_laboratory_test is the key behind the externalLaboratoryTests navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ExternalLaboratoryTestPrices : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_external_laboratory_test_price { set; get; }
        [Required]
        public int id_external_laboratory_test { set; get; }
        /// <summary>
        /// decimal(18,4) keeps four places after the point, so a price of 12.34567 is stored as
        /// 12.3457 in that column.
        /// </summary>
        [Column(TypeName = "decimal(18,4)"), Required]
        public decimal price { set; get; }
        [Required]
        public DateTime from { set; get; }
        /// <summary>
        /// to is nullable, so a price row can have no end of its window.
        /// </summary>
        public DateTime? to { set; get; }
        public string? days_of_week { set; get; }        
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }

        [ForeignKey("id_external_laboratory_test")]
        public ExternalLaboratoryTests? externalLaboratoryTests { get; set; }
    }
}
