/*
 * Returns a found profile with its price, specimens, indications, exams, curve lists in both the
 * Price and Quoter shapes, a validation string, iva settings, agreements and common discounts.
 * ValidateProfileAgreement and ValidateProfileCommonDiscountsModel hold those last two lists, and
 * each can be tied to a curve through a nullable id_profile_curve_price.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class FindProfileViewModel
    {
        public int id_profile { get; set; }
        public int id_price { get; set; }
        public bool is_critic { get; set; }
        public bool is_curve { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }

        /// <summary>
        /// Entity Framework Core takes TypeName as the column type text when it maps this property.
        /// </summary>
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }

        public List<ProfileExamSpecimenViewModel>? exams_specimens { get; set; }
        public List<ListExamIndicationsViewModel>? listExamIndications { get; set; }
        public List<Price.CurveViewModel> listCurves { get; set; }
        /// <summary>
        /// The name is qualified with Quoter, so this is a different class from
        /// PrintTicket.CurvesViewModel.
        /// </summary>
        public List<Quoter.CurvesViewModel> listCurvesQuoter { get; set; }
        public string? validation { get; set; }
        public List<ProfileExamViewModel>? listExams { get; set; }
        public bool config_iva { get; set; }
        public double value_iva { get; set; }
        
        public List<ValidateProfileAgreement> agreement { get; set; }
        public List<ValidateProfileCommonDiscountsModel> CommonDiscounts { get; set; }
    }

    public class ValidateProfileAgreement
    {
        public int id_agreement { get; set; }
        public int id_agreement_test_range { get; set; }
        public int? id_profile_curve_price { get; set; }
        public string contract_number { get; set; }
        /// <summary>
        /// A float keeps about seven significant digits and needs an explicit cast before
        /// arithmetic with a decimal price.
        /// </summary>
        public float percentage { get; set; }
        public bool is_global { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool required_invoice_company { get; set; }
    }
    public class ValidateProfileCommonDiscountsModel
    {
        public int id_common_discount { get; set; }
        public int? id_profile_curve_price { get; set; }
        public bool auto_redeem { get; set; }
        public float percentage_discount { get; set; }
        public string valid_to { get; set; }
        public string valid_from { get; set; }
    }
}
