/*
 * One curve price row: its id, commercial line name, sampling count and decimal price, each zero
 * or null until set.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListCurvesProfileViewModel
    {
        public int id_profile_curve_price { get; set; }
        public string name_commercial_line { get; set; }
        public int number_sampling { get; set; }
        public decimal price { get; set; }
    }
}
