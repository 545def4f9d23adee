using System.Collections.Generic;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Exams of a work order of one section, grouped by specimen (one sticker per group).
    /// </summary>
    public class GroupSection
    {
        public int id_section { get; set; }
        public Dictionary<int, List<WorkOrderExam>> grupos { get; set; }
    }
}
