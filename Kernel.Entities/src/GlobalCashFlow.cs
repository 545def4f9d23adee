/*
 * Records a total amount and a deposited amount, keyed by id_cash_flow. The user who captured it
 * is reachable through the User navigation.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class GlobalCashFlow : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_global_cash_flow { get; set; }        
        /// <summary>
        /// As a non-nullable int, id_user_capture makes EF Core treat the User relationship as
        /// required even without Required.
        /// </summary>
        public int id_user_capture { get; set; }
        public int id_cash_flow { get; set; }
        [Required]
        public decimal total_amount { get; set; }
        public decimal amount_deposit { get; set; }

        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        [ForeignKey("id_user_capture")]
        public User? User { set; get; }
    }
}
