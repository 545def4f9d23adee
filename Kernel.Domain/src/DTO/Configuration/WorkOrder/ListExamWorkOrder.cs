/*
 * Describes one exam inside a work order: exam identity and specimen origin, send and status
 * state, section and price, urgency, plus fields for the maquila branch and for the mic sample,
 * folio, site, type and lot.
 */
#nullable disable
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListExamWorkOrder
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool check_specimen { get; set; }
        public int id_specimen_origin { get; set; }
        public string name_specimen_origin { get; set; }
        public string name_specimen { get; set; }
        /// <summary>
        /// id_work_order_exam is a plain int, so an unset value reads as 0.
        /// </summary>
        public int id_work_order_exam { get; set; }
        public bool refused_check_specimen { get; set; }
        public bool is_simple { get; set; }
        /// <summary>
        /// The three is_send flags are nullable bools, so each can be true, false or unset.
        /// </summary>
        public bool? is_send1 { get; set; }
        public bool? is_send2 { get; set; }
        public bool? is_send3 { get; set; }
        public int? id_estatus_exam { get; set; }
        public string name_status { get; set; }
        public bool check_forwarded { get; set; }
        public int id_section { get; set; }
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public string name_section { get; set; }
        public bool? is_urgent { get; set; }
        public bool? is_critic { get; set; }

        public bool is_maquila { get; set; }
        public string branch_maquila { get;set; }
        public int? id_branch_maquila { get; set; }
        public int? id_mic_detail_sample { get; set; }
        public string folio_mic { get; set; }
        public int? id_mic_site { get; set; }
        /// <summary>
        /// id_mic_type_sample is a string, while the other mic ids are nullable ints.
        /// </summary>
        public string id_mic_type_sample { get; set; }
        public string mark_and_lot_send { get; set; }
        public string expiration_send { get; set; }
        public int? id_work_order_profile { get; set; }
        public int? id_work_order { get; set; }
        public string nameMic { get; set; }


    }
}
