/*
 * Input for creating an exam: section and optional subsection, specimen, codes and names, sale and
 * report flags, and analyte options. It also carries a production cost, starting prices per
 * commercial line and transports.
 */
using Kernel.Domain.DTO.Configuration.Transports;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class CreateViewModel
    {
        /// <summary>
        /// RequiredAttribute only rejects null, so on ints and bools such as this one it always
        /// passes. id_specimen and id_specimen_provenance carry no Required attribute at all.
        /// </summary>
        [Required]
        public int id_section { get; set; }
        public int? id_subsection { get; set; }
        public int id_specimen { get; set; }
        public int id_specimen_provenance { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string alias { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        public string delivery_time { get; set; }
        [Required]
        public bool individual_sale { get; set; }
        [Required]
        public bool is_referenced { get; set; }
        [Required]
        public bool is_critic { get; set; }
        public bool is_simple { get; set; }
        public bool enable_analyte_configuration { get; set; }
        public int? number_projections { get; set; }
        public bool? use_antibiogram { get; set; }
        public bool print_new_page { get; set; }
        [Required]
        [Column(TypeName = "18,4")]
        public decimal cost { get; set; }

        /// <summary>
        /// Holds one FirstPriceViewModel per commercial line. TransportView comes from the
        /// Transports namespace.
        /// </summary>
        public List<FirstPriceViewModel> list_prices { get; set; }
        public List<TransportView> list_transports { get; set; }
    }
}
