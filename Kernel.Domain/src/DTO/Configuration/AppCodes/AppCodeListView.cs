/*
 * Groups the types built around application codes, which tie an analyte to a brand, analyzer or
 * machine model. AppCodeView is the input shape, with a nullable id_app_code. AppCodeListView is
 * the listing shape and adds resolved names and status flags; both carry their methods as
 * MethodView lists. Per-patient lookups send ModelAppCodeByNim and get back
 * ResponseViewAppCodePatient, which pairs a ListAppCodeByPatient header with AppCodesbyPatient
 * rows. The remaining classes are flat rows for interface data, exams per code and code updates.
 */
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.AppCodes
{
    public class AppCodeListView
    {
        public int id_app_code { get; set; }
        public int? id_brand { get; set; }
        public string? brand_name { get; set; }
        public int? id_analyzer { get; set; }
        public string? analyzer_name { get; set; }
        public int? id_machine_model { get; set; }
        public string ? machine_model_name { get; set; }
        public int id_info_analyte { get; set; }
        public string info_analyte_name { get; set; }
        public string code { get; set; }
        public string convertion_factor { get; set; }
        /// <summary>
        /// methods is nullable, so readers must handle null as well as an empty list.
        /// </summary>
        public List<MethodView> ?methods { get; set; }
        public bool status { get; set; }
        public bool status_brand { get; set; }
        public bool? is_analyte { get; set; }
    }

    public class AppCodesbyPatient
    {
        public int id_exam { get; set; }
        public string? name_exam { get; set; }
        public string? app_code { get; set; }
    }

    public class AppCodesInterfaz
    {
        public int id_app_code { get; set; }
        public int? id_brand { get; set; }
        public int id_info_analyte { get; set; }
        public string? app_code { get; set; }
        public string? code_info_analyte { get; set; }
        public string? name_exam { get; set; }
        public string? name_method { get; set; }
        public bool is_default { get; set; }
        public string? analyte { get; set; }
        public string? gender { get; set; }
        public string? type_result { get; set; }
    }

    public class AppCodeView
    {
        /// <summary>
        /// Nullable here but not in AppCodeListView or UpdateAppCodeView.
        /// </summary>
        public int? id_app_code { get; set; }
        public int? id_brand { get; set; }
        public int? id_analyzer { get; set; }
        public int? id_machine_model { get; set; }
        public int id_info_analyte { get; set; }
        public string code { get; set; }
        /// <summary>
        /// The conversion factor is text, not a number, so any arithmetic needs parsing first.
        /// </summary>
        public string convertion_factor { get; set; }
        public List<MethodView>? methods { get; set; }
    }

    public class ExamsByAppcode
    {
        public string code { get; set; }
        public string name_exam { get; set; }
    }

    public class GetListAppCodes
    {
        public string? app_code { get; set; }
        public string? machine_model { get; set; }
    }

    public class ListAnalyticsByExam
    {
        public int id_exam { get; set; }
        
        public int id_analyte { get; set; }
        public string? code { get; set; }
        public string name { get; set; }
        public string? app_code { get; set; }

        /// <summary>
        /// The ForeignKey attribute points this navigation at an id_info_analyte key.
        /// </summary>
        [ForeignKey("id_info_analyte")]
        public InfoAnalyte InfoAnalyte { get; set; }
    }

    public class ListAppCodeByPatient
    {
        /// <summary>
        /// nim and machine_model form the same pair that ModelAppCodeByNim sends as the request.
        /// </summary>
        public string nim { get; set; }
        public string machine_model { get; set; }
        public string full_name { get; set; }
        public string sexo { get; set; }
        public string type_of_sample { get; set; }
        public string abbrev_type_of_sample { get; set; }
    }

    /// <summary>
    /// Groups the exams that share one app code on a machine model.
    /// </summary>
    public class ListAppCodesExams
    {
        public string app_code { get; set; }
        public string model_machine { get; set; }
        public List<ExamsByAppcode> exams { get; set; }
    }

    public class MethodView
    {
        public int id_method { get; set; }
        public string? name { get; set; }
        public string code { get; set; }
    }

    public class ModelAppCodeByNim
    {
        public string nim { get; set; }
        public string machine_model { get; set; }
    }

    public class ResponseViewAppCodePatient
    {
        public ListAppCodeByPatient paciente { get; set; }
        /// <summary>
        /// listaAppCode is nullable, so a patient can come back without any code list.
        /// </summary>
        public List<AppCodesbyPatient>? listaAppCode { get; set; }
    }

    public class UpdateAppCodeView
    {
        /// <summary>
        /// Unlike AppCodeView, this takes one app_code string and a non-nullable machine model id.
        /// </summary>
        public int id_app_code { get; set; }
        public int id_machine_model { get; set; }
        public string app_code { get; set; }
    }


}
