using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

/// <summary>
/// Ordered step of an exam; position sets the order among an exam's processes.
/// </summary>
public class ExamProcess : IUpdate, ISoftDelete, ICreate
{
    public int id_exam_process {get; set;}
    public int id_exam {get; set;}
    public int id_process {get; set;}  
    public int position {get; set;}
    /// <summary>
    /// Aliquot tubes this step makes for the exam, and the section of the exam.
    /// </summary>
    public int number_of_tubes {get; set;}
    public int id_section {get; set;}
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }  

    [ForeignKey("id_exam")]
    public Exam? Exam { get; set; } 
    [ForeignKey("id_process")]
    public Process? Process { get; set; }

}
