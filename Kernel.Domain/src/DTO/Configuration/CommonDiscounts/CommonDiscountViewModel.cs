/*
 * Full common discount definition: creator and optional authorizer, name and code, validity dates,
 * days of the week held in one string, an optional percentage, an auto-redeem flag, conditions,
 * discounted tests, section and excluded exam ids, and the commercial line tree with its branch
 * children.
 */
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class CommonDiscountViewModel
    {
        public int id_common_discount { get; set; }
        public int id_user_created { get; set; }
        public int? id_user_authorized { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public DateTime valid_from { get; set; }
        public DateTime valid_to { get; set; }
        public string days_of_week { get; set; }
        public float? percentage { get; set; }
        public DateTime? authorized_at { get; set; }
        public bool auto_redeem { get; set; }
        public CommonDiscountConditionsViewModel Conditions { get; set; }
        public List<CommonDiscountTestViewModel> Tests { get; set; }
        public List<int> Sections { get; set; }
        public List<int> ExamExcludes { get; set; }
        public List<CommercialLineBranchView> comercialLine_branch { get; set; }
    }
}
