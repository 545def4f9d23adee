/*
 * Work-order views exchanged with the medical API. A work-order header joins patient, branch,
 * status and company data with three nested lists: profiles, exams and sections. Each profile
 * carries its own exam list, so an exam can sit directly on the order or inside a profile. The
 * remaining classes hold a temporary patient record, a flat work-order row with Spanish field
 * names, NIM and password credentials, and code and name pairs for patient-list parameters.
 */
using Kernel.Domain.DTO.Apis.Machine;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace Kernel.Domain.DTO.Apis.DalvetixMedicalApi
{
    /// <summary>
    /// One exam line of a work order. id_work_order_exam identifies the order-exam link, while
    /// id_exam identifies the exam itself. The nullable urgency, criticality and imaging flags keep
    /// an unset value apart from false.
    /// </summary>
    public class ListExamWorkOrderPatient
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public bool is_simple { get; set; }
        public string abbreviation { get; set; }
        public bool check_specimen { get; set; }
        public int id_specimen_origin { get; set; }
        public string name_specimen_origin { get; set; }
        public string name_specimen { get; set; }
        public int id_work_order_exam { get; set; }
        public bool refused_check_specimen { get; set; }
        public int id_section { get; set; }
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public string name_section { get; set; }
        public bool? is_urgent { get; set; }
        public bool? is_critic { get; set; }
        /// <summary>
        /// The maquila branch name and id are nullable, so an exam can leave both empty.
        /// </summary>
        public bool is_maquila { get; set; }
        public string? branch_maquila { get; set; }
        public int? id_branch_maquila { get; set; }
        public bool? is_imagnoly { get; set; }
    }

    public class ListFilterWorkOrderPatient
    {
        //datos de la orden
        [Required]
        public int id_work_order { get; set; }
        //datos del paciente  
        public int? id_gender { get; set; }
        //datos paciente
        [Required]
        public int id_patient { get; set; }
        [Required]
        public string name_patient { get; set; }
        //datos de la sucursal
        [Required]
        public int id_brach { get; set; }
        [Required]
        public string name_branch { get; set; }

        //datos de la orden
        [Required]
        public string admision_date { get; set; }
        /// <summary>
        /// Required on a nullable DateTime makes a null value fail model validation. The nullable
        /// type also lets binding produce null instead of a default date.
        /// </summary>
        [Required]
        public DateTime? created_date { get; set; }
        [Required]
        public DateTime? updated_date { get; set; }
        public string? nim { get; set; }
        public string? observations_sample { get; set; }
        public int id_status { get; set; }
        public string? income_type { get; set; }
        public int? id_company { get; set; }
        public string? company_name { get; set; }
        public bool send_results_pacient { get; set; }
        public bool is_maquila { get; set; }
        public bool is_micro { get; set; }

        /// <summary>
        /// listExam sits beside the profiles, and each profile carries a separate exam list of its
        /// own, so any code that walks every exam on the order must visit both.
        /// </summary>
        public List<ListProfileWorkOrderPatient> listProfile { get; set; }
        public List<ListExamWorkOrderPatient> listExam { get; set; }
        public List<ListSectionViewModel> listSections { get; set; }
        /// <summary>
        /// Date has an internal setter, so only code in this assembly can assign it; other callers
        /// can only read it. Its runtime type is whatever object was assigned.
        /// </summary>
        public object Date { get; internal set; }
        public bool? is_available { get; set; }
    }

    public class ListPatientTemp
    {
        public int? id_patient { get; set; }
        public int? id_gender { get; set; }
        public int? id_state { get; set; }
        public int? id_municipality { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string name { get; set; }
        /// <summary>
        /// DataType(Date) only marks birthday for date-only display and editing. The property still
        /// stores a full DateTime, including any time part.
        /// </summary>
        [DataType(DataType.Date)]
        public DateTime birthday { get; set; }
        public string curp { get; set; }
        public string address { get; set; }
        public string cp { get; set; }
        public string colony { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// Profile line of a work order. Its listExam reuses the exam line shape, so the same exam
    /// fields appear whether an exam sits on the order directly or inside a profile.
    /// </summary>
    public class ListProfileWorkOrderPatient
    {
        public int id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public int id_specimen_origin { get; set; }
        public string name_specimen_origin { get; set; }
        public string name_profile { get; set; }
        public string name { get; set; }
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        public bool? is_urgent { get; set; }
        public List<ListExamWorkOrderPatient> listExam { get; set; }
    }

    public class ListWorkOrdersExams
    {
        public int id_paciente { get; set; }
        public string Contrasena { get; set; }
        public string Nim { get; set; }
        public string nombre { get; set; }
        public string apellido { get; set; }
        public string celular { get; set; }
        public string nombre_completo { get; set; }
        public int edad_paciente { get; set; }
        public int status { get; set; }
        public int sucursal { get; set; }
        public int codigo_sexo { get; set; }
        public DateTime fecha { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        /// <summary>
        /// deleted_at is the only nullable timestamp here, so an absent value reads as null rather
        /// than DateTime.MinValue.
        /// </summary>
        public DateTime? deleted_at { get; set; }
        public int id_institucion { get; set; }
    }

    public class NimPasswordView
    {
        public string nim { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public int ban { get; set; }
        public bool is_printed { get; set; }
    }

    public class ParameterListPatientsView
    {
        public string code { get; set; }
        public string name { get; set; }
    }
}
