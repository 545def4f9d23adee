/*
 * One sampling point of a profile curve in a quote: whether it exists, its curve, profile price
 * and price ids, the sampling number, its price and the chosen time option.
 */
using Kernel.Entities.Configuration;
using System.ComponentModel.DataAnnotations.Schema;
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class CurvesViewModel
    {
        public bool exist { get; set; }
        /// <summary>
        /// This is a BigInteger from System.Numerics, so the id is not bounded by the range of
        /// long.
        /// </summary>
        public BigInteger id_profile_curve_price { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public TimesCurves time { get; set; }

    }
}
