/*
 * One commercial line id and name with its ListProfileExamCommercialLines entries, which are null
 * until assigned.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListProfileCommercialLines
    {
         public int id_commercial_line { get; set; }
         public string name_commercial_line { get; set; }
         public List<ListProfileExamCommercialLines> ListProfileExamCommercialLines { get; set; }

    }
}
