/*
 * Bundles a quote id with three nullable lists: the quoted tests with price ids and prices, and
 * the exam and profile price details.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListTestByWorkOrder
    {
        public int id_quoter { get; set; }
        public List<ListTestWhitPrice>? ListTestQuoter { get; set;  }
        public List<ExamWhitPrice>? ListExamPrices { get; set; }
        public List<FindProfileViewModel>? ListProfilePrices { get; set; }
    }
}
