/*
 * Company creation input with a list of business names and microsite settings. [Required] on the
 * bool, int and DateTime fields cannot fail, because RequiredAttribute only rejects null and blank
 * strings, so false or 0 still pass. results_email and password_microsite carry no attribute, and
 * requirements is nullable next to the is_requirements flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class CreateViewmodel
    {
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
        public string results_email { get; set; }
        [Required]
        public bool microsite { get; set; }
        public string password_microsite { get; set; }
        [Required]
        public int category { get; set; }
        [Required]
        public int is_block { get; set; }
        [Required]
        public bool consecutive_number { get; set; }
        /// <summary>
        /// For a list, [Required] only rejects null, so an empty list passes.
        /// </summary>
        [Required]
        public List<CompanyBusinessNamesViewModel> listCompanyBusinessNames { get; set; }
        public bool is_requirements { get; set; }
        public string? requirements { get; set; }
    }
}
