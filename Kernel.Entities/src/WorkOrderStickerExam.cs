/*
 * Join row attaching a work-order exam to a sticker. It implements ICreate and ISoftDelete but not
 * IUpdate, so it has no updated_at.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderStickerExam : ICreate, ISoftDelete
    {
        /// <summary>
        /// The two required ids are its only identifying fields; the row has no id of its own.
        /// </summary>
        [Required] public int id_work_order_sticker { get; set; }
        [Required] public int id_work_order_exam { get; set; }
        public DateTime created_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_work_order_sticker")] public WorkOrderSticker WorkOrderSticker { get; set; }
        [ForeignKey("id_work_order_exam")] public WorkOrderExam WorkOrderExam { get; set; }
    }
}
