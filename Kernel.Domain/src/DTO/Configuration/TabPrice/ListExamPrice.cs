/*
 * One exam price row under a rate: ids of rate, price, exam and commercial line, their display
 * names, the line's color, and two decimal amounts, price and production_price.
 */
namespace Kernel.Domain.DTO.Configuration.TabPrice
{
    public class ListExamPrice
    {
        #region PROPERTIES
        public int id_rate { get; set; }
        public int id_price { get; set; }
        public int id_exam { get; set; }
        public int id_commercial_line { get; set; }
        public string name_rate { get; set; }
        public string name_commercial_line { get; set; }
        public string color_commercial_line { get; set; }
        public string code_exam { get; set; }
        public string name_exam { get; set; }
        public decimal price { get; set; }
        public decimal production_price { get; set; }
        #endregion
    }
}
