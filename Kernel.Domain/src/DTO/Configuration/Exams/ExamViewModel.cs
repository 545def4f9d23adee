/*
 * Returns an exam for viewing or editing: its ids and required identity fields, and display names
 * for section, subsection, specimen and provenance. It also carries the default method, select
 * items for specimen, provenance, transports and analyte info, the external laboratories, and
 * flags for type, completeness and print layout.
 */
using System.ComponentModel.DataAnnotations;
using Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using Kernel.Domain.DTO.Configuration.Selects;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ExamViewModel
    {
        [Required]
        public int id_exam { get; set; }

        [Required]
        public int id_section { get; set; }

        public int? id_subsection { get; set; }

        public int id_specimen { get; set; }

        public int id_specimen_provenance { get; set; }

        /// <summary>
        /// Nullable, so an exam may have no default app code method; name_method_default carries
        /// that method's name.
        /// </summary>
        public int? id_app_code_method_default { get; set; }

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
        [Required] public bool individual_sale { get; set; }

        [Required] public bool is_referenced { get; set; }

        [Required] public bool is_critic { get; set; }

        public string name_section { get; set; }

        public string name_subsection { get; set; }

        public string name_specimen { get; set; }

        public string name_specimen_provenance { get; set; }
        
        public List<ListExternalLaboratoriesFromExam> ListExternalLaboratories { get; set; }
        public SelectItem select_specimen { get; set; }

        public SelectItem select_specimen_provenance { get; set; }

        public List<SelectItem> select_transports { get; set; }

        /// <summary>
        /// Despite the id_ prefix, this field holds a whole SelectItem, not an integer.
        /// </summary>
        public SelectItem id_info_analyte { get; set; }

        public string name_method_default { get; set; }

        public bool is_simple { get; set; }

        public string validation { get; set; }

        public bool is_complete { get; set; }

        public bool is_imagenology { get; set; }

        public bool is_micro { get; set; }

        public bool enable_analyte_configuration { get; set; }

        public int? number_projections { get; set; }

        public bool? use_antibiogram { get; set; }

        public bool print_new_page { get; set; }
    }
}
