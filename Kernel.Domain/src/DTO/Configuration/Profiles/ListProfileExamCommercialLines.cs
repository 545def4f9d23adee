/*
 * One exam's row in a profile for one commercial line: ids, name, code, order, float percentages,
 * and decimal and float amounts.
 */
using Kernel.Entities.Configuration;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListProfileExamCommercialLines
    {
        public int id_profile_exam_commercial_line { get; set; }
        public int id_profile_exam { get; set; }
        public int id_commercial_line { get; set; }
        public int id_exam { get; set; }
        public string name_exam { get; set; }
        public string code_exam { get; set; }
        public float percentage { get; set; }
        public float percentage_with_toma { get; set; }
        public float percentage_without_toma { get; set; }

        /// <summary>
        /// C# has no implicit conversion between decimal and float, so an expression such as price
        /// * (decimal)percentage needs the cast shown.
        /// </summary>
        public decimal price { get; set; }

        public decimal production_price { get; set; }

        public decimal total { get; set; }
        public float total_with_toma { get; set; }
        public float total_without_toma { get; set; }
        public int order { get; set; }
    }
}
