/*
 * Flat report row for agreement pricing. It holds the company, commercial line and contract fields
 * as strings, one test's name and code, a quantity range, and the percentage, agreement price and
 * profit price as decimals.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class ListDetailPercentageAgreementsViewModel
    {
        public string code_company { get; set; }
        public string name_company { get; set; }
        public string name_commercial_line { get; set; }
        public string contract_number { get; set; }
        public string validity_agreement { get; set; }
        public string status_agreement { get; set; }
        public string name_test { get; set; }
        public string code_test { get; set; }
        public int min_range { get; set; }
        /// <summary>
        /// max_range is nullable while min_range is not, so a row can carry a lower bound with no
        /// upper bound; an unset min_range is 0.
        /// </summary>
        public int? max_range { get; set; }
        [Column(TypeName = "18,2")]
        public decimal percentage { get; set; }
        [Column(TypeName = "18,2")]
        public decimal price_agreement { get; set; }
        [Column(TypeName = "18,2")]
        public decimal profit_price { get; set; }
    }
}
