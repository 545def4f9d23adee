/*
 * Pairs a list of ItemProfile entries with a top-level list of ItemExam entries.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ListProfilesAndExams
    {
        public List<ItemProfile> profiles { get; set; }
        public List<ItemExam> exams { get; set; }
    }
}
