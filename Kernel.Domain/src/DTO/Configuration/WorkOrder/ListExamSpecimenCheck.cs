/*
 * Bundles a nim with the ExamSpecimenCheck entries listed for it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamSpecimenCheck
    {
        public string  nim {get;set;}
        public List<ExamSpecimenCheck> examenes { get; set; }
    }
}
