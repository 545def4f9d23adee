/*
 * Stores a number for a branch on a date. It implements none of the create, update or soft-delete
 * contracts and has no timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class WorkOrderDay
    {
        public int id_work_order_day { get; set; }
        public int id_branch { get; set; }
        public DateTime date { get; set; }
        public int number { get; set; }
    }
}
