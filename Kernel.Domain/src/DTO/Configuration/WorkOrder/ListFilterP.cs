/*
 * Filter row for a work-order list: order id, patient and branch names, admission date, creation
 * date and an optional nim, with DataAnnotations marking the required members.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListFilterP
    {
        [Required]
        public int id_work_order { get; set; }
        public int gender { get; set; }
        [Required]
        public string name_patient { get; set; }
        [Required]
        public int id_brach { get; set; }
        [Required]
        public string name_branch { get; set; }
        [Required]
        public string admision_date { get; set; }
        /// <summary>
        /// Because created_date is a nullable DateTime, [Required] makes validation reject a null
        /// creation date.
        /// </summary>
        [Required]
        public DateTime? created_date { get; set; }
        public string? nim { get; set; }
    }
}
