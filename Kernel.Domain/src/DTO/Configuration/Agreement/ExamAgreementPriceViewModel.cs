/*
 * Lists the price of one exam or profile under an agreement. id_exam and id_profile are both
 * nullable, so a row can stand for either. Three decimal prices sit beside a curve flag and its
 * CurveViewModel list.
 */
using Kernel.Domain.DTO.Configuration.Price;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ExamAgreementPriceViewModel
    {
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public string code { get; set; }
        public string? name { get; set; }
        public bool is_curve { get; set; }
        /// <summary>
        /// All three prices carry the same 18,2 column type name.
        /// </summary>
        [Column(TypeName = "18,2")]
        public decimal price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal production_price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal production_profit_price { get; set; }
        public List<CurveViewModel> listCurves { get; set; }

    }
}
