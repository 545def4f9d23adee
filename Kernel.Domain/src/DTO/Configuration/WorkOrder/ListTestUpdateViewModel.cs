/*
 * Describes one exam or profile on a work order being edited, with its price, urgency, tax,
 * specimen, curve, time and external-laboratory data, plus three optional discount checks.
 * ValidateSpecialDiscount, ValidateAgreementDetail and ValidateCommonDiscountDetail each tie a
 * work-order discount id to a special discount, agreement or common discount, with a percentage
 * and a decimal amount. WorkOrderUpdateModel carries a list of these items in ListTest.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Profiles;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListTestUpdateViewModel
    {
        public bool exist { get; set; }
        /// <summary>
        /// Both order ids are nullable, so an item may hold an exam row, a profile row, both, or
        /// neither.
        /// </summary>
        public Nullable<int> id_work_order_exam { get; set; }
        public Nullable<int> id_work_order_profile { get; set; }
        public Nullable<int> id_exam { get; set; }
        public Nullable<int> id_profile { get; set; }
        public Nullable<int> id_rate { get; set; }
        public Nullable<int> id_price { get; set; }
        public Nullable<int> id_profile_price { get; set; }
        public Nullable<int> id_external_laboratory { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
        public string? abbreviation { get; set; }
        public bool is_referenced { get; set; }
        public bool is_urgent { get; set; }
        public bool is_curve { get; set; }
        public bool is_canceled { get; set; }
        public string? name_external_laboratory { get; set; }
        /// <summary>
        /// Both prices are decimal while value_iva is a double, so any arithmetic combining them
        /// needs an explicit cast.
        /// </summary>
        public decimal price { get; set; }
        public decimal price_urgent { get; set; }
        public bool config_iva { get; set; }
        public double value_iva { get; set; }
        public string? observations_general { get; set; }
        /// <summary>
        /// specimenExam is a single nullable specimen, kept apart from the listSpecimen list.
        /// </summary>
        public ExamSpecimenViewModel? specimenExam { get; set; }
        public List<ExamSpecimenViewModel> listSpecimen { get; set; }
        /// <summary>
        /// workOrderCurves holds sampling data and time entries for this item; profileCurves is a
        /// list of CurveViewModel.
        /// </summary>
        public WorkOrderEditProfileCurve workOrderCurves { get; set; }
        public List<CurveViewModel> profileCurves{ get; set; }
        public List<ListUpdateTimes> listTimes { get; set; }
        public List<ProfileExamViewModel> listExams { get; set;}
        /// <summary>
        /// The three discount checks start as null and stay null unless they are set, so code that
        /// reads them must handle null.
        /// </summary>
        public ValidateSpecialDiscount ValidateTestSpecialDiscount { get; set; } = null; 
        public ValidateAgreementDetail ValidateAgreementDiscount { get; set; } = null;
        public ValidateCommonDiscountDetail ValidateCommonDiscountDetail { get; set; } = null;
        public List<ValidExamExternalLaboratories> ListExternalLaboratories { get; set; }
    }
    public class ValidateSpecialDiscount
    {
        public int id_work_order_discount { get; set; }
        public int id_special_discount { get; set; }
        public decimal amount { get; set; }
        /// <summary>
        /// Percentages in these classes are float while amounts are decimal, so mixing the two
        /// needs a cast.
        /// </summary>
        public float percentage { get; set; }
    }

    public class ValidateAgreementDetail
    {
        public int id_work_order_discount { get; set; }
        public int id_agreement { get; set; }
        public int id_agreement_test_range { get; set; }
        public float percentage { get; set; }
        public decimal amount { get; set; }
        public bool auto_reedem { get; set; }
        public string contract_number { get; set; }
    }
    public class ValidateCommonDiscountDetail
    {
        public int id_work_order_discount { get; set; }
        public int id_common_discount { get; set; }
        public bool auto_redeem { get; set; }
        public float percentage_discount { get; set; }
        public decimal amount { get; set; }
        /// <summary>
        /// valid_to and valid_from are strings, so comparing them as dates requires parsing them
        /// first.
        /// </summary>
        public string valid_to { get; set; }
        public string valid_from { get; set; }
    }
}
