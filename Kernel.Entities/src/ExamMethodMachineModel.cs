/*
 * Links one ExamMethod to one MachineModel by id. ExamMethod lists these rows in
 * ExamMethodMachineModels.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExamMethodMachineModel : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_exam_method_machine_model { get; set; }
    /// <summary>
    /// Both foreign ids are required ints, so a link row always names a method and a model.
    /// </summary>
    [Required]
    public int id_machine_model { get; set; }
    [Required]
    public int id_exam_method { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_exam_method")]
    public ExamMethod? ExamMethod { get; set; }
    [ForeignKey("id_machine_model")]
    public MachineModel? MachineModel { get; set; }

}
