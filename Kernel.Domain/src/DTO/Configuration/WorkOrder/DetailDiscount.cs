/*
 * Describes one work order discount: its type and date, the exam or profile it touched by nullable
 * id and name, the patient, and price figures.
 */
#nullable disable
using System;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class DetailDiscount
    {
        public int id_work_order_discount { get; set; }
        public string type_discount { get; set; }
        public DateTime date { get; set; }
        public int? id_exam { get; set; }
        public string name_exam { get; set; }
        public int? id_profile { get; set; } 
        public string name_profile { get; set; }
        public string nim { get; set; }
        public string name_patient { get; set; }
        /// <summary>
        /// These amounts are float, so values such as 0.1 are stored only approximately.
        /// </summary>
        public float percentage { get; set; }
        public float price { get; set; }
        public float discount { get; set; }
        public float price_discount { get; set; }
    }
}
