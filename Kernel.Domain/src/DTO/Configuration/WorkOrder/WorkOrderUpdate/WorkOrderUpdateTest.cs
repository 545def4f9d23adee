/*
 * One test in a work order update: ids of its exam or profile row, agreement, discounts, price and
 * rate, its name and code, state flags, prices and discounts, plus its specimens and curve data.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder.WorkOrderUpdate
{
    public class WorkOrderUpdateTest
    {
        #region PROPERTIES
        public int id_work_order { get; set; }
        public bool exist { get; set; }
        /// <summary>
        /// Most ids are nullable, so a test may fill some of them and leave the rest null.
        /// </summary>
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public int? id_agreement { get; set; }
        public int? id_agreement_test_range { get; set; }
        public int? id_common_discount { get; set; }
        public int? id_exam { get; set; }
        public int? id_price { get; set; }
        public int? id_profile { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_rate { get; set; }
        public int? id_special_discount { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool is_canceled { get; set; }
        public bool is_curve { get; set; }
        public bool is_referenced { get; set; }
        public bool is_urgent { get; set; }
        /// <summary>
        /// Discounts and price are double while price_urgent is decimal, and C# has no implicit
        /// conversion between them, so mixing them needs an explicit cast.
        /// </summary>
        public double? percentage_discount { get; set; }
        public double? amount_discount { get; set; }
        public double price { get; set; }
        public decimal price_urgent { get; set; }
        /// <summary>
        /// Keeps one specimen and also a list of specimens, both of type SpecimenExamVIewModel.
        /// </summary>
        public SpecimenExamVIewModel specimenExam { get; set; }
        public List<SpecimenExamVIewModel> listSpecimen { get; set; }
        /// <summary>
        /// Curve prices and times in the WorkOrderUpdateCurves shape.
        /// </summary>
        public WorkOrderUpdateCurves workOrderCurves { get; set; }
        #endregion
    }
}
