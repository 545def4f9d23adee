/*
 * Holds the data for one analyte row during result capture. It carries ids and display names for
 * the analyte, its group, type, units, method and device, along with the captured result and the
 * users who captured and validated it. It also carries print-style flags, imaging flags and price
 * data. It is a plain property bag with no logic and no validation attributes, so any rule about
 * which fields go together lives in the code that fills and reads it. Unset non-nullable ints and
 * bools stay 0 and false.
 */
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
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
        public int? id_type_precoded_text { get; set; }
        public int? id_unit { get; set; }
        /// <summary>
        /// id_unit and id_unit_to are independent nullable ids, each paired with its own name
        /// string, name_unit and name_unit_to.
        /// </summary>
        public int? id_unit_to { get; set; }
        public string name_type_analyte { get; set; }
        public string name_analyte_group { get; set; }
        public string name_type_precoded_text { get; set; }
        public int? integers { get; set; }
        public int? decimals { get; set; }
        public string name_unit { get; set; }
        public string name_unit_to { get; set; }
        public string? compute { get; set; }
        public bool? replace { get; set; }
        public bool? auto_select { get; set; }
        public bool required { get; set; }
        public bool isCaptured { get; set; }
        /// <summary>
        /// There is a single capture object, a list of capture users and one validating user, so
        /// several users can appear beside at most one validator.
        /// </summary>
        public ExamAnalyteCapture capture { get; set; }
        public List<UserCapture> usersCapture { get; set; }
        public bool isValidate { get; set; }
        public UserCapture userValidate { get; set; }
        public string comute { get; set; }
        public string name_variable { get; set; }
        public bool? is_analyte { get; set; }
        /// <summary>
        /// No initializer here, so local_methods and usersCapture are null until a caller assigns
        /// them.
        /// </summary>
        public List<MethodExam> local_methods { get; set; }
        public string abbreviation_exam_reference { get; set; }
        public bool print_chart { get; set; }
        /// <summary>
        /// result is nullable text, and nothing in this class checks it against the integers or
        /// decimals counts.
        /// </summary>
        public string? result { get; set; }
        public bool visible { get; set; }
        public string? observation { get; set; }
        public string? hemolized { get; set; }
        public string? interpretative_data { get; set; }
        public int? id_device { get; set; }
        public string? device { get; set; }
        /// <summary>
        /// decimal rather than float, so amounts keep exact base-ten values such as 0.10.
        /// </summary>
        public decimal? price { get; set; }
        public bool? visible_with_zero_price { get; set; }
        public string? id_scan_state { get; set; }
        public int idExam { get; set; }
        public bool EnableToSial { get; set; }
        public string? loinc { get; set; }
        public bool requires_membership { get; set; }
        public int id_analysis_type { get; set; }
        public int id_exam { get; set; }
        public int? id_exam_result { get; set; }
        public bool? ViewReportImage { get; set; }
        public string? id_device_mobile { get; set; }
        public bool enable_to_resend { get; set; }
        public bool? buenaCalidad { get; set; }
        public bool recaptura { get; set; }
        public bool validated { get; set; }
        public bool interpretation { get; set; }
        public string? sample { get; set; }
        public bool enable_to_result_report_sign { get; set; }
        public bool enable_to_checksignature { get; set; }
        public bool visible_in_camera_capture { get; set; }
        public bool visible_in_print_report { get; set; }
        public int motive_id { get; set; }
        public string? draw_code { get; set; }
        public bool exemptsurveillance { get; set; }
        public bool UltraSound { get; set; }
        public bool Xray { get; set; }
        public bool MRI { get; set; }
        public bool Mammography { get; set; }
        public bool SmearAndCultures { get; set; }
        public string? exam_section { get; set; }
        public string? exam_method { get; set; }
        public bool print_bold_font { get; set; }
        public int print_format_transform { get; set; }
        public bool print_italics_font { get; set; }
        public bool print_underlined_font { get; set; }
        public bool? verified { get; set; }
        /// <summary>
        /// Typed with a fully qualified entity class, so this DTO carries an entity object from
        /// Kernel.Entities.Command directly.
        /// </summary>
        public Kernel.Entities.Command.AnalyteImagenologyCapture? AnalyteImagenology { get; set; }
    }
}
