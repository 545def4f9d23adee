/*
 * One work-order exam with its exam id, its name and a bool statusMuestra flag.
 */
using Kernel.Entities.Configuration;

namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ItemExamSample
    {
        public int id_work_order_exam { get; set; }
        public int id_exam { get; set; }
        public string name { get; set; }
        public bool statusMuestra { get; set; }
    }
}
