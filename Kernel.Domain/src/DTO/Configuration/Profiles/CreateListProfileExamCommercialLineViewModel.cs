/*
 * Carries a commercial line id together with the list of exams and discounts to assign under it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class CreateListProfileExamCommercialLineViewModel
    {
        public int id_commercial_line { get; set; }
        public List<ListExamDiscount> exams { get; set; }
    }
}
