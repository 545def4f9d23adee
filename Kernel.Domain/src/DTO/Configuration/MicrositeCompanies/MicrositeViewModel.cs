/*
 * Builds a nested report of work orders. MicrositeViewModel holds a required list of
 * MicrositeDetailPatient entries, five integer totals, and Lista_Excel_Microsite rows. Each
 * patient entry holds its profiles, its exams and its section names, and each profile again holds
 * its own exams, so ListExamMicrosite appears at two levels. Prices on exams and profiles are
 * decimals with a Column type name, while the patient amount is a plain decimal and every total is
 * an int.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.MicrositeCompanies
{
    /// <summary>
    /// A row of the lista_excel list: nombre, company, consecutivo as an int, and nim as a string.
    /// </summary>
    public class Lista_Excel_Microsite
    {
        public string nombre { get; set; }
        public string company { get; set; }
        public int consecutivo { get; set; }
        public string nim { get; set; }
    }
    /// <summary>
    /// One exam in a work order, with its specimen, status, section, price and maquila data. The
    /// same type is used in a patient's listExam and inside each profile's listExam.
    /// </summary>
    public class ListExamMicrosite
    {
        public int id_exam { get; set; }
        public string name { get; set; }

        public string abbreviation { get; set; }
        public bool check_specimen { get; set; }
        public int id_specimen_origin { get; set; }
        public string name_specimen_origin { get; set; } // Name Specimen origin
        public string name_specimen { get; set; }

        public int id_work_order_exam { get; set; }
        public bool refused_check_specimen { get; set; }
        public bool is_simple { get; set; }
        
        /// <summary>
        /// The three is_send flags and id_estatus_exam are nullable, so each may be unset rather
        /// than false or 0.
        /// </summary>
        public bool? is_send1 { get; set; }
        public bool? is_send2 { get; set; }
        public bool? is_send3 { get; set; }
        public int? id_estatus_exam { get; set; }
        public string name_status { get; set; }
        
        public bool check_forwarded { get; set; }
        public int id_section { get; set; }
        
        /// <summary>
        /// Column gives the price a database type name. It matters only where this class is mapped
        /// to a table, and JSON serialization ignores it.
        /// </summary>
        [Column(TypeName = "18,4")]
        public decimal price { get; set; }
        
        public string name_section { get; set; }
        public bool? is_urgent { get; set; }
        public bool? is_critic { get; set; }
        
        /// <summary>
        /// is_maquila is a plain bool, while branch_maquila and id_branch_maquila may be null.
        /// </summary>
        public bool is_maquila { get; set; }
        public string branch_maquila { get; set; }
        public int? id_branch_maquila { get; set; }
    }

    /// <summary>
    /// One profile in a work order: its specimen origin, names, price, an optional is_urgent flag
    /// and its own exam list.
    /// </summary>
    public class ListProfileMicrosite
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
        public List<ListExamMicrosite> listExam { get; set; }

    }

    /// <summary>
    /// Wraps only a section name.
    /// </summary>
    public class ListSectionViewModelMicrosite
    {
        public string name_section { get; set; }
    }

    /// <summary>
    /// One work order for a patient: ids, dates kept as strings, branch and company names, payment
    /// data, invoice and sending flags, and its profiles, exams and sections.
    /// </summary>
    public class MicrositeDetailPatient 
    { 
        public int id_work_order { get; set; }
        public int? id_patient { get; set; }
        public string nim { get; set; }
        public string name_patient { get; set; }
        public string income_type { get; set; }
        public string admision_date { get; set; }
        public string name_branch { get; set; }
        public string membership { get; set; }
        public string fech { get; set; }
        public int id_estatus_order { get; set; }
        public bool is_parcial { get; set; }
        public int gender { get; set; }
        public string fechAndDate { get; set; }
        public bool paid { get; set; }
        /// <summary>
        /// idCompany and id_company are separate nullable ints, and nothing here keeps them equal.
        /// </summary>
        public int? idCompany { get; set; }
        public string name_company { get; set; }
        public List<ListProfileMicrosite> listProfileWorkOrders { get; set; }
        public List<ListExamMicrosite> listExam { get; set; }
        public List<ListSectionViewModelMicrosite> listSections { get; set; }
        public bool valid_invoice { get; set; }
        public int? id_company { get; set; }
        public string UUID { get; set; }
        public bool is_send_email { get; set; }
        /// <summary>
        /// idpay and id_user are non-nullable ints that default to 0. amount is a decimal and
        /// nameMethod a string.
        /// </summary>
        public int idpay { get; set; }
        public int id_user { get; set; }
        public decimal amount { get; set; }
        public string nameMethod { get; set; }
        public bool send_doctor { get; set; }
    
}

    /// <summary>
    /// The top-level result, holding the patient entries, their totals and the lista_excel rows.
    /// </summary>
    public class MicrositeViewModel
    {
        /// <summary>
        /// Required rejects only a null list, so an empty list passes.
        /// </summary>
        [Required]
        public List<MicrositeDetailPatient> WorkOrderDetailPatient { get; set; }
        /// <summary>
        /// The totals are stored values set apart from the lists; nothing in this class computes
        /// them from the entries.
        /// </summary>
        public int total_Work_Orders { get; set; }
        public int total_ExamAndPerfil { get; set; }
        public int total_MountEP { get; set; }
        public int total_Patient { get; set; }
        public int total_PatienCompany { get; set; }
        public List<Lista_Excel_Microsite> lista_excel { get; set; }

    }
}
