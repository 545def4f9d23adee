/*
 * Company update input with the creation fields plus the company id, username and
 * sample_periodicity, where results_email and password_microsite are nullable. Only the fields up
 * to send_results_pacient carry [Required]. Of those, the int, bool and DateTime ones cannot fail
 * it, since RequiredAttribute only rejects null or blank strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class UpdateViewModel
    {
        [Required]
        public int id_company { get; set; }
        [Required]
        public int id_company_turn { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public bool is_maquila { get; set; }
        [Required]
        public DateTime customer_since { get; set; }
        [Required]
        public bool send_results_pacient { get; set; }
        public string? results_email { get; set; }
        public bool microsite { get; set; }
        public string? password_microsite { get; set; }
        public string username { get; set; }
        public int category { get; set; }
        public int is_block { get; set; }
        public bool consecutive_number { get; set; }
        public string sample_periodicity { get; set; }
        /// <summary>
        /// Unlike in creation, the business name list has no [Required], so null is accepted.
        /// </summary>
        public List<CompanyBusinessNamesViewModel> listCompanyBusinessNames { get; set; }
        public bool is_requirements { get; set; }
        public string? requirements { get; set; }

    }
}
