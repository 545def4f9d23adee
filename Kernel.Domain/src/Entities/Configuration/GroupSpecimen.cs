using System.Collections.Generic;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Exams of a work order that share a specimen (one sticker per group).
    /// </summary>
    public class GroupSpecimen
    {
        public int id_specimen { get; set; }
        public List<WorkOrderExam> datos { get; set; }
    }
}
