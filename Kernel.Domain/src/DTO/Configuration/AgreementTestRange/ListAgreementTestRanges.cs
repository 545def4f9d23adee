/*
 * One pricing range of an agreement test. It holds an integer min with a nullable max, a float
 * percentage, and decimal discount and sale amounts. id_range is a string even though the other
 * ids are ints.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.AgreementTestRange
{
    public class ListAgreementTestRanges
    {
        public int id_agreement_test_range { get; set; }
        public string id_range { get; set; }
        public string alertClass { get; set; }
        public int min { get; set; }
        public int? max { get; set; }
        public float percentage { get; set; }
        [Column(TypeName = "18,4")]
        public decimal discountPesos { get; set; }
        [Column(TypeName = "18,4")]
        public decimal sale { get; set; }
    }
}
