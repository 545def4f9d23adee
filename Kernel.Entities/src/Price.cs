/*
 * A decimal price valid from a required from date. Its exam, external laboratory, profile and rate
 * ids are all nullable, so a row may reference any subset of them through the matching
 * navigations.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Price
    {
        public int id_price { get; set; }
        public DateTime from { get; set; }
        public int? id_exam { get; set; }
        public int? id_external_laboratory { get; set; }
        public int? id_profile { get; set; }
        public int? id_rate { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// Nullable, so a price can be stored with a start date and no end date.
        /// </summary>
        public DateTime? to { get; set; }

        [ForeignKey("id_exam")] public Exam? Exam { get; set; }
        [ForeignKey("id_external_laboratory")] public ExternalLaboratories? ExternalLaboratories { get; set; }
        [ForeignKey("id_profile")] public Profile? Profile { get; set; }
        [ForeignKey("id_rate")] public Rate? Rate { get; set; }
    }
}
