/*
 * Carries one work order row for a filtered listing: patient, branch and admission details,
 * status, income type and company, result and invoice flags, and nested lists of the order's
 * profiles, exams and sections.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListFilterWorkOrder
    {
        /// <summary>
        /// Required members are checked by model validation, which reports null values, so
        /// created_date fails when null even though its type allows it.
        /// </summary>
        [Required]
        public int id_work_order { get; set; }
        public int id_gender { get; set; }
        [Required]
        public int id_patient { get; set; }
        public int gender { get; set; }
        [Required]
        public string name_patient { get; set; }
        [Required]
        public int id_brach { get; set; }
        [Required]
        public string name_branch { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string surnames { get; set; }
        [Required]
        public string admision_date { get; set; }
        [Required]
        public DateTime? created_date { get; set; }
        public string nim { get; set; }
        public string observations_sample { get; set; }
        public int id_status { get; set; }
        public string income_type { get; set; }
        public int? id_company { get; set; }
        public string company_name { get; set; }
        public bool send_results_pacient { get; set; }
        public bool is_maquila { get; set; }
        public bool is_micro { get; set; }
        public List<ListProfileWorkOrder> listProfile { get; set; }
        public List<ListExamWorkOrder> listExam { get; set; }
        public List<ListSectionViewModel> listSections { get; set; }

        /// <summary>
        /// Date is an object whose setter is internal, so only code in its own assembly can assign
        /// it.
        /// </summary>
        public Object Date { get; internal set; }
        /// <summary>
        /// is_available is a nullable bool, so it may be true, false or unset.
        /// </summary>
        public bool? is_available { get; set; }
        public bool valid_invoice { get; set; }
        public string UUID { get; set; }

        public bool is_send_email { get; set; }
    }
}
