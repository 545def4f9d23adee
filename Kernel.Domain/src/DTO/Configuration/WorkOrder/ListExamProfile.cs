/*
 * Describes a requested test entry, as used by CreateViewModel.listExamProfile: nullable ids for
 * exam, profile, price, discounts and agreement, a decimal discount and urgent price, specimen
 * choices, curves and urgency flags.
 */
#nullable disable
using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamProfile
    {
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public int? id_price { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool check_forwarded { get; set; }
        public bool check_specimen { get; set; }
        public int? id_common_discount { get; set; }
        public int? id_special_discount { get; set; }
        public decimal discount { get; set; }
        public decimal urgent_price { get; set; }
        public int? id_agreement { get; set; }
        public int? id_agreement_test_range { get; set; }
        public List<ExamSpecimenViewModel> array_specimens { get; set; }
        public List<Kernel.Domain.DTO.Configuration.Price.CurveViewModel> curves_aux { get; set; }
        /// <summary>
        /// date is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime date { get; set; }
        public bool is_urgent { get; set; }
        public bool auto_redeem { get; set; }
    }
}
