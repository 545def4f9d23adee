/*
 * Sticker for a work order, storing a required barcode string and a required payload string.
 * WorkOrderStickerExam rows attach exams to it by its id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Every string and id here is required, and the work-order link is required through the
    /// non-nullable id_work_order.
    /// </summary>
    public class WorkOrderSticker: ICreate, IUpdate, ISoftDelete
    {
        [Required] public int id_work_order_sticker { get; set; }
        [Required] public int id_work_order { get; set; }
        [Required] public string barcode { get; set; }
        [Required] public string payload { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order")] public WorkOrder WorkOrder { get; set; }
    }
}
