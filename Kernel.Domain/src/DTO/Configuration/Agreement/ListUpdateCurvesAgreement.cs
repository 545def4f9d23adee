/*
 * Carries an updated curve price: its curve id, an optional price id, a sampling number, the price
 * and the ranges to update.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ListUpdateCurvesAgreement
    {
        public int id_profile_curve_price { get; set; }
        public int? id_price { get; set; }
        public int number_sampling {  get; set; }
        public decimal price {  get; set; }
        public List<ListUpdateRangeCurveModel> listAgreementTestRanges { get; set; }
    }
}
