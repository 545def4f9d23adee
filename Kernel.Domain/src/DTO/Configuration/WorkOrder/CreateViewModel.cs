/*
 * Collects what is submitted to create a work order: patient and branch, optional company and
 * quoter, observation texts, result delivery flags, invoice data, requested tests, payments,
 * doctors, an uploaded medical order and additional work orders. Because medical_order is an
 * IFormFile, the model is filled from a multipart form rather than from a JSON body.
 */
#nullable disable
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class CreateViewModel
    {
        [Required]
        public int id_patient { get; set; }
        [Required]
        public int id_branch { get; set; }
        /// <summary>
        /// id_company, id_quoter and id_work_order_priority are nullable, so null, not 0, marks
        /// them as not given.
        /// </summary>
        public int? id_company { get; set; }
        public int id_printer_point { get; set; }
        public int id_income_type { get; set; }
        public int? id_quoter { get; set; }
        public string observations { get; set; }
        public string observations_sample { get; set; }
        public string observations_general { get; set; }
        public int? id_work_order_priority { get; set; }
        public bool print_results { get; set; }
        public bool send_email { get; set; }
        public bool send_whatsapp { get; set; }
        public bool send_doctor { get; set; }
        public bool results_partial { get; set; }
        public bool is_pay_for_company { get; set; }
        public bool requiered_invoice { get; set; }
        public string business_name { get; set; }
        public string rfc { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public int id_use_cfdi { get; set; }
        public bool print_invoice { get; set; }
        public bool send_invoice { get; set; }
        public bool formWorkOrder { get; set; }
        public decimal iva { get; set; }
        /// <summary>
        /// listExamProfile items carry nullable exam and profile ids with price, discount, specimen
        /// and urgency details.
        /// </summary>
        public List<ListExamProfile> listExamProfile { get; set; }
        public List<ListPayMethods> listPayMethods { get; set; }
        public List<ListDoctors> listDoctors { get; set; }
        public IFormFile medical_order { get; set; }
        public List<AdditionalWorkOrder> additional_work_orders { get; set; }
    }
}
