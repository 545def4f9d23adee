/*
 * Stores one image path for a work-order exam result. route_image starts as null! and [Required]
 * keeps null out of its column. There is no navigation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderExamResultsImage: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_work_order_exam_result_image { get; set; }
        [Required]
        public int id_work_order_exam_result { get; set; }
        [Required]
        public string route_image { get; set; } = null!;
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
