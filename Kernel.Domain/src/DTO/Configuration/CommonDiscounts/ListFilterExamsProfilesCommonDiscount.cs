/*
 * Exams with prices and found profiles grouped under one common discount; both lists are nullable,
 * so either one can be absent.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ListFilterExamsProfilesCommonDiscount
    {
        public int id_common_discount { get; set; }
        public string name_common_discount { get;set; }
        public List<ExamWhitPrice>? list_exams { get; set; }
        public List<FindProfileViewModel>? list_profiles { get; set; }
    }
}
