/*
 * Row giving a test's price under a rate. It carries the rate's name and abbreviation, the
 * optional commercial line, branch and exam or profile it belongs to with their names, the price
 * and profit price as decimals, and a validity window.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class ListDetailPercentageTest
    {
        public int id_rate { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public string name_rate { get; set; }
        public string abbreviation_rate { get; set; }
        public string name_commercial_line { get; set; }
        public string name_branch { get; set; }
        public string name_test { get; set; }
        public string code_test { get; set; }
        [Column(TypeName = "18,2")]
        public decimal price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal profit_price { get; set; }
        public DateTime from { get; set; }
        /// <summary>
        /// to is nullable while from is not, so a row can have a start date with no end date.
        /// </summary>
        public DateTime? to { get; set; }
    }
}
