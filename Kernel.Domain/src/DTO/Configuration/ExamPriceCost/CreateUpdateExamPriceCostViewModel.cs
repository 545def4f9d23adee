/*
 * Sets the cost and price of one exam under one rate. RequiredAttribute checks only for null, so
 * these value-type fields always pass it.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExamPriceCost
{
    public class CreateUpdateExamPriceCostViewModel
    {
        [Required]
        public int id_exam { get; set; }
        [Required]
        public int id_rate { get; set; }
        [Required]
        public decimal cost { get; set; }
        [Required]
        public decimal price { get; set; }
    }
}
