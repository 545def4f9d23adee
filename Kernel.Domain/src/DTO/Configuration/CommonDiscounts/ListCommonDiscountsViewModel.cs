/*
 * List-row form of a common discount. Dates and the authorization time arrive as preformatted
 * strings rather than DateTime, the creator and authorizer appear as names beside their ids, and
 * linked commercial lines, branches, sections and excluded exams are flat id lists. Tests keep the
 * shape used in CommonDiscountViewModel.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ListCommonDiscountsViewModel
    {
        public int id_common_discount { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public int id_user_created { get; set; }
        public int? id_user_authorized { get; set; }
        public string valid_from { get; set; }
        public string valid_to { get; set; }
        public string days_of_week { get; set; }
        public float? percentage { get; set; }
        public string authorized_at { get; set; }
        public bool auto_redeem { get; set; }
        public string userCreated { get; set; }
        public string userAuthorized { get; set; }
        /// <summary>
        /// DiscountCondition uses the view with a non-nullable day range.
        /// </summary>
        public CommonDiscountConditionView DiscountCondition { get; set; }
        public List<int> CommercialLines { get; set; }
        public List<int> Branches { get; set; }
        public List<int> ExamExcludes { get; set; }
        public List<int> Sections { get; set; }
        public List<CommonDiscountTestViewModel> DiscountTest { get; set; }
        public List<GetExamSectionsViewModel> ExamSections { get; set; }
    }
}
