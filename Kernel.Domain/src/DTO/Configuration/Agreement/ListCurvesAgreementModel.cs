/*
 * Links a curve price id to the list of agreement test ranges that apply to it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ListCurvesAgreementModel
    {
        public int id_profile_curve_price { get; set; }
        public List<ListCurvesRangeModel> listAgreementTestRanges { get; set; }
    }
}
