/*
 * Input for updating an exam: the create model's fields plus id_exam, an optional external
 * laboratory, a no_has_price flag and a profile id. Transports arrive in two lists:
 * list_transports as SelectItem values and select_transports as TransportView values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Domain.DTO.Configuration.Selects;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class UpdateViewModel
    {
        [Required]
        public int id_exam { get; set; }
        [Required]
        public int id_section { get; set; }
        public int? id_subsection { get; set; }
        public int id_specimen { get; set; }
        public int id_specimen_provenance { get; set; }
        public int? id_external_laboratory { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string alias { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        public string delivery_time { get; set; }
        /// <summary>
        /// Required on these bools always passes, because RequiredAttribute only rejects null.
        /// </summary>
        [Required] 
        public bool individual_sale { get; set; }
        [Required]
        public bool is_referenced { get; set; }

        [Required] 
        public bool is_critic { get; set; }

        /// <summary>
        /// Column is schema metadata only, so it neither rounds nor checks the value during binding
        /// or validation.
        /// </summary>
        [Column(TypeName = "18,2")] 
        public decimal cost { get; set; }

        public List<FirstPriceViewModel> list_prices { get; set; }
        
        public List<SelectItem> list_transports { get; set; }

        public int? number_projections { get; set; }
        public bool? use_antibiogram { get; set; }
        public bool print_new_page { get; set; }
        public bool is_simple { get; set; }
        public bool enable_analyte_configuration { get; set; }
        public bool no_has_price { get; set; }
        /// <summary>
        /// Non-nullable, so an absent profile arrives as 0.
        /// </summary>
        public int id_profile { get; set; }
        public List<Kernel.Domain.DTO.Configuration.Transports.TransportView> select_transports { get; set; }
    }
}
