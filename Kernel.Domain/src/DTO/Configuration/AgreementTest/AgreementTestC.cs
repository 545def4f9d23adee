/*
 * Per-test agreement pricing shapes. Each test points to a profile or an exam through two nullable
 * ids and carries a list of quantity ranges. The create and list shapes also carry curve data
 * beside an is_curve flag. The update shape omits curves and makes cant_sample non-nullable.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTestRange;

namespace Kernel.Domain.DTO.Configuration.AgreementTest
{
    public class CreateAgreementTestViewModel
    {
        /// <summary>
        /// The id is nullable on create, so entries can be sent without an existing id.
        /// </summary>
        public int? id_agreement_test { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public bool is_curve { get; set; }
        public int? cant_sample { get; set; }
        public List<NewTestRangesViewModel> listAgreementTestRanges { get; set; }
        public List<ListCurvesAgreementModel> listCurves { get; set; }
    }

    public class ListAgreementTest
    {
        public int id_agreement_test { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public bool is_curve { get; set; }
        public int? cant_sample { get; set; }
        /// <summary>
        /// Besides the sale price, the list view returns production price and production profit
        /// price, each as a decimal.
        /// </summary>
        [Column(TypeName = "18,2")]
        public decimal price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal production_price { get; set; }
        [Column(TypeName = "18,2")]
        public decimal production_profit_price { get; set; }
        public List<ListAgreementTestRanges> listAgreementTestRanges { get; set; }
        public List<ListUpdateCurvesAgreement> listCurves { get; set; }
    }

    public class UpdateAgreementTest
    {
        public int id_agreement_test { get; set; }
        public int id_agreement { get; set; }
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        /// <summary>
        /// cant_sample is non-nullable here, so an update with no sample count binds to 0, not to
        /// null as in the create and list shapes.
        /// </summary>
        public int cant_sample { get; set; }
        public List<UpdateListTestRangesViewModel> listAgreementTestRanges { get; set; }
    }
}
