/*
 * One range row for curve updates. It holds the bounds, a percentage, a discount amount and a sale
 * price, plus a string id_range and an alertClass string.
 */
using Kernel.Domain.DTO.Configuration.Price;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ListUpdateRangeCurveModel
    {
        public int id_agreement_test_range { get; set; }
        public string id_range { get; set; }
        public string alertClass { get; set; }
        public int min { get; set; }
        public int? max { get; set; }
        public float percentage { get; set; }
        /// <summary>
        /// discountPesos and sale are marked 18,4 rather than the 18,2 used on other amounts.
        /// </summary>
        [Column(TypeName = "18,4")]
        public decimal discountPesos { get; set; }
        [Column(TypeName = "18,4")]
        public decimal sale { get; set; }
    }
}
