/*
 * One commercial line with its name, a color string, and the ListProfileExamCommercialLines
 * entries attached to it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListCommercialLineProfile
    {
        public int id_commercial_line { get; set; }
        public string name_commercial_line { get; set; }
        public string color_commercial_line { get; set; }
        public List<ListProfileExamCommercialLines> exams { get; set; }
    }
}
