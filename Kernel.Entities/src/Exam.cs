/*
 * Describes a laboratory exam: its codes and names, and the section, subsection, specimen and
 * provenance it belongs to. It carries sale, processing and report flags, and optional links to a
 * default app code method, an external laboratory, a modality, a profile, an exam section and a
 * finding. Collections hold its analytes, the ProfileExam rows that include it and its external
 * laboratory tests. Each nullable id is paired with a nullable navigation, so those links can be
 * missing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class Exam : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_exam {get; set;}
    [Required]    
    public int id_section {get; set;}
    public int? id_subsection {get; set;}
    /// <summary>
    /// Without [Required], these two are still non-nullable ints, so an exam built without them
    /// holds 0 in each.
    /// </summary>
    public int id_specimen {get; set;}
    public int id_specimen_provenance {get; set;}
    /// <summary>
    /// This feeds AppCodeMethodDefault, which is separate from the per-method AppCodeMethod link on
    /// ExamMethod.
    /// </summary>
    public int? id_app_code_method_default {get; set;}
    public int? id_external_laboratory {get; set;}
    [Required]    
    public string code {get; set;} = null!;
    [Required]    
    public string alias {get; set;} = null!;
    [Required]    
    public string name {get; set;} = null!;
    [Required]    
    public string abbreviation {get; set;} = null!;
    public string? delivery_time {get; set;}
    [Required]    
    public bool individual_sale {get; set;}
    [Required]    
    public bool is_referenced {get; set;}
    [Required]    
    public bool is_critic {get; set;}
    public bool is_simple {get; set;}
    public bool is_complete {get; set;}
    public bool enable_analyte_configuration {get; set;}
    /// <summary>
    /// number_projections and use_antibiogram are nullable, so null means the value is not set,
    /// unlike the plain bool flags around them.
    /// </summary>
    public int? number_projections {get; set;}  
    public bool? use_antibiogram {get; set;}
    /// <summary>
    /// Plain bool flags like this one default to false when they are not set.
    /// </summary>
    public bool print_new_page {get; set;}
    /// <summary>
    /// Aliquot tubes the exam takes.
    /// </summary>
    public int number_of_tubes {get; set;}

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_section")]
    public Section? Section { get; set; }
    [ForeignKey("id_subsection")]
    public SubSection? SubSection { get; set; }
    [ForeignKey("id_external_laboratory")]
    public ExternalLaboratories? ExternalLaboratories { get; set; }
    [ForeignKey("id_specimen")]
    public Specimen? Specimen { get; set; }
    [ForeignKey("id_specimen_provenance")]
    public SpecimenProvenance? SpecimenProvenance { get; set; }
    [ForeignKey("id_app_code_method_default")]
    public AppCodeMethod? AppCodeMethodDefault { get; set; }

    public List<Analyte>? Analytes { get; set; }
    /// <summary>
    /// ProfileExams starts as null despite its non-nullable type, while Analytes and
    /// ExternalLaboratoryTests are declared nullable.
    /// </summary>
    public IList<ProfileExam> ProfileExams { get; set; } = null!;
    public IList<ExternalLaboratoryTests>? ExternalLaboratoryTests { get; set; }

    /// <summary>
    /// id_laboratory is a required int with no navigation here.
    /// </summary>
    public int id_laboratory { get; set; }
    public bool? study_type { get; set; }
    /// <summary>
    /// id_exam_class and id_analysis_type are nullable ids with no navigation here, so nothing in
    /// this class checks them.
    /// </summary>
    public int? id_exam_class { get; set; }
    public bool? view_image_jpg { get; set; }
    public bool? enable_to_sial { get; set; }
    public int? id_modality { get; set; }
    /// <summary>
    /// Each of these nullable ids sits on the same line as its navigation, tied together by
    /// ForeignKey.
    /// </summary>
    [ForeignKey("id_modality")] public Modality? Modality { get; set; }
    public int? id_profile { get; set; }
    [ForeignKey("id_profile")] public Profile? Profile { get; set; }
    /// <summary>
    /// loinc is an optional string.
    /// </summary>
    public string? loinc { get; set; }
    public bool? requires_membership { get; set; }
    public int? id_analysis_type { get; set; }
    public bool enable_to_result_report_sign { get; set; }
    public bool enable_to_checksignature { get; set; }
    public bool visible_in_camera_capture { get; set; }
    public bool exemptsurveillance { get; set; }
    public int? id_exam_section { get; set; }
    [ForeignKey("id_exam_section")] public ExamSection? ExamSection { get; set; }
    public int? id_finding { get; set; }
    [ForeignKey("id_finding")] public Finding? Finding { get; set; }
}
