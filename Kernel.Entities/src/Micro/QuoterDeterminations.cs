/*
 * Describes one priced line of a quotation: an exam or profile, both optional keys, with a
 * required price id and price, optional discount data, status, list and observations, and
 * timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace Kernel.Entities.Configuration.Micro
{
    public class QuoterDeterminations : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_quoter_determination { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        [Required]
        public int id_price { get; set; }
        [Required]
        public decimal price { get; set; }
        public int? id_discount { get; set; }
        /// <summary>
        /// The percentage is held as a whole-number int, while the amounts beside it are decimals.
        /// </summary>
        public int? percentage_discount { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to zero when not assigned, unlike discount_par.
        /// </summary>
        public decimal price_discount { get; set; }
        public decimal? discount_par { get; set; }
        public decimal? price_discount_par { get; set; }
        public int? id_estatus { get; set; }
        public string? list_nom { get; set; }
        public string? observations_det { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_exam")]
        public Exam? Exam { get; set; }

        [ForeignKey("id_profile")]
        public Profile? Profile { get; set; }

    }
}
