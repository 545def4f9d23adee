/*
 * Describes an exam as sold under a rate: its identity and section, the chosen price, an optional
 * external laboratory, and the config_iva flag with value_iva. It also carries the agreement, the
 * common discount, and the indications, curves and external laboratories that apply to it.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Price;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ExamWhitPrice
    {
        [Required]
        public int id_exam { get; set; }
        [Required]
        public int id_section { get; set; }
        public int? id_subsection { get; set; }
        public int id_specimen { get; set; }
        [Required]
        public int id_rate { get; set; }
        [Required]
        public int id_price { get; set; }
        /// <summary>
        /// Nullable, so an exam can have no external laboratory; name_external_laboratory gives
        /// that laboratory's name.
        /// </summary>
        public int? id_external_laboratory { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string alias { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        [Required]
        public bool individual_sale { get; set; }
        [Required]
        public bool is_referenced { get; set; }
        public string name_section { get; set; }
        public string name_subsection { get; set; }
        public string name_specimen { get; set; }
        public string name_rate { get; set; }
        public string name_external_laboratory { get; set; }

        public bool config_iva { get; set; }

        /// <summary>
        /// value_iva is a double while price is a decimal, so C# needs an explicit cast before the
        /// two can be combined in arithmetic.
        /// </summary>
        public double value_iva { get; set; }
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public ValidateAgreement agreement { get; set; }
        public ValidateExamCommonDiscount ValidateExamCommonDiscount { get; set; }
        public List<ListExamIndications> listIndications { get; set; }
        public List<CurveViewModel> listCurves { get; set; }
        /// <summary>
        /// Each entry is an external laboratory with its own price id and price for this exam.
        /// </summary>
        public List<ValidExamExternalLaboratories> listExternalLaboratories { get; set; }

    }

}
