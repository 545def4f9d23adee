/*
 * Holds a date, a branch and two int bounds for a nim range; if unset, the date reads
 * DateTime.MinValue.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class DataFromRangeNim2
    {
        public DateTime date_range_nim { get; set; }
        public int branch_range_nim { get; set; }
        public int init_range_nim { get; set; }
        public int end_range_nim { get; set; }
    }
}
