/*
 * Reports an exam's production cost, sell price and margin by id, code and name. The margin is
 * supplied by whoever fills the model, since nothing here computes it.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExamPriceCost
{
    public class ExamPriceCostViewModel
    {
        [Required]
        public int id_exam { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public decimal production_cost { get; set; }
        [Required]
        public decimal sell_price { get; set; }
        [Required]
        public decimal margin_gain { get; set; }
    }
}
