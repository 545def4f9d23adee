using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    /// <summary>
    /// Analyte line in result capture, carrying its references, format, units, capture state and
    /// validation state.
    /// </summary>
    public class AnalyteCapture
    {
        public int id_analyte { get; set; }
        public string? sub_id { get; set; }
        public int? id_analyte_references { get; set; }
        public int? id_exam_method_references { get; set; }
        public int? id_analyte_group { get; set; }
        public int? id_type_analyte { get; set; }
        public int id_work_order_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string name_group { get; set; }
        /// <summary>
        /// Null when the analyte has no precoded text type.
        /// </summary>
        public int? id_type_precoded_text { get; set; }
        public int? id_unit { get; set; }
        /// <summary>
        /// Target unit, with its name in name_unit_to.
        /// </summary>
        public int? id_unit_to { get; set; }
        public string name_type_analyte { get; set; }
        public string name_analyte_group { get; set; }
        public string name_type_precoded_text { get; set; }
        /// <summary>
        /// Digit counts for formatting the result; null means none are set.
        /// </summary>
        public int? integers { get; set; }
        public int? decimals { get; set; }
        public string name_unit { get; set; }
        public string name_unit_to { get; set; }
        /// <summary>
        /// Optional formula text.
        /// </summary>
        public string? compute { get; set; }
        public bool? replace { get; set; }
        public bool? auto_select { get; set; }
        public bool required { get; set; }
        /// <summary>
        /// True once a value exists in capture.
        /// </summary>
        public bool isCaptured { get; set; }
        public ExamAnalyteCapture capture { get; set; }
        /// <summary>
        /// Users who have captured this analyte.
        /// </summary>
        public List<UserCapture> usersCapture { get; set; }
        /// <summary>
        /// True once validated, with the validating user in userValidate.
        /// </summary>
        public bool isValidate { get; set; }
        public UserCapture userValidate { get; set; }
        public string comute { get; set; }
        public string name_variable { get; set; }
        public bool? is_analyte { get; set; }
        /// <summary>
        /// Methods available for this analyte.
        /// </summary>
        public List<MethodExam> local_methods { get; set; }
        public string abbreviation_exam_reference { get; set; }
        public bool print_chart { get; set; }
    }
}
