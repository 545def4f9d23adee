/*
 * Patient and sample data for one work order: identity and contact fields, the nim, sample
 * observations, a background image as raw bytes, an is_micro flag, and the profiles and exams on
 * the order.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListFilterSamplePatient
    {
        [Required]
        public int id_work_order { get; set; }
        /// <summary>
        /// gender is nullable here, so a missing value stays null, whereas ListFilterP's int gender
        /// becomes 0.
        /// </summary>
        public int? gender { get; set; }
        public int id_brach { get; set; }
        public string? phone { get; set; }
        public string? mail { get; set; }
        public Nullable<int> age { get; set; }
        public string? curp { get; set; }
        [Required]
        public string name_patient { get; set; }
        public string? name { get; set; }
        public string? surname { get; set; }
        public string? admision_date { get; set; }
        /// <summary>
        /// Unlike in ListFilterP, nim is required here, so validation rejects a null or empty nim.
        /// </summary>
        [Required]
        public string nim { get; set; }
        public string? observations_sample { get; set; }
        public byte[] background_image { get; set; }
        public bool is_micro { get; set; }
        public List<ListProfileWorkOrder> listProfile { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
    }
}
