/*
 * Describes one priced curve option with its ids, sampling count, decimal price and a TimeCurves
 * value-and-label pair.
 */
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.PrintTicket
{
    public class CurvesViewModel
    {
        public bool exist { get; set; }
        /// <summary>
        /// This is a BigInteger, while the same-named id is an int elsewhere here; an explicit cast
        /// to int throws OverflowException above 2,147,483,647.
        /// </summary>
        public BigInteger id_profile_curve_price { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public TimeCurves time { get; set; }
    }

    public class TimeCurves
    {
        public int value { get; set; }
        public string label { get; set; }
    }
}
