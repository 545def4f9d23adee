/*
 * Holds price data for exams and profiles. It covers a create request with optional curve prices,
 * dashboard and list views that show a price with its curve prices, and an update request. Dates
 * arrive as DateTime on create and update but are returned as strings in the view models. The
 * Column type names are schema metadata only; they neither round nor validate a bound decimal.
 */
using Kernel.Domain.DTO.Configuration.Selects;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.Price
{

    public class CreateViewModel
    {
        /// <summary>
        /// All four references are nullable and nothing here requires any of them, so a request may
        /// name an exam, a profile, both or neither.
        /// </summary>
        public int? id_rate { get; set; }
        public int? id_external_laboratory { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }

        [Column(TypeName = "18,4")]
        public decimal price { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable DateTime; an omitted from binds as
        /// DateTime.MinValue.
        /// </summary>
        [Required]
        public DateTime from { get; set; }

        public DateTime? to { get; set; }

        public List<CurveViewModel> curves { get; set; }
    }

    public class CurvePriceViewModel
    {
        public int id_profile_curve_price { get; set; }
        public int id_price { get; set; }
        public int number_sampling { get; set; }
        public string name_profile { get; set; }
        public decimal price { get; set; }
    }

    public class CurveViewModel
    {
        public bool exist { get; set; }
        /// <summary>
        /// id_profile_curve_price is a BigInteger here but an int in CurvePriceViewModel, so
        /// copying between the two needs a conversion.
        /// </summary>
        public BigInteger id_profile_curve_price { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_price { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
        public SelectItem time { get; set; }
    }

    public class PriceDashboardViewModel
    {
        public int id_price { get; set; }
        public int id_rate { get; set; }

        public int? id_profile { get; set; }
        public int? id_exam { get; set; }

        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public string from { get; set; }
        public string to { get; set; }

        // Aux
        public string name_exam { get; set; }
        public string name_profile { get; set; }
        /// <summary>
        /// config_iva and value_iva are carried beside the price, but this class does not apply
        /// them to it.
        /// </summary>
        public bool config_iva { get; set; }
        public double value_iva { get; set; }
        // Propierty lis curve
        public List<CurvePriceViewModel> curvePrices { get; set; }
    }

    public class PriceViewModel
    {
        public int id_price { get; set; }
        public int id_rate { get; set; }

        public int? id_profile { get; set; }
        public int? id_exam { get; set; }

        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public string from { get; set; }
        public string to { get; set; }

        // Aux
        public string name_exam { get; set;}
        public string name_profile { get; set; }

        // Propierty lis curve
        public List<CurvePriceViewModel> curvePrices { get; set; }
    }

    public class UpdateViewModel
    {
        [Required]
        public int id_price { get; set; }

        [Required]
        public int id_rate { get; set; }

        public int? id_profile { get; set; }
        public int? id_exam { get; set; }

        [Required]
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }

        [Required]
        public DateTime from { get; set; }

        public DateTime? to { get; set; }
    }
}
