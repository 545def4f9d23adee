/*
 * Binds a variable name to an Analyte under one ComplexAnalyteCompute. Only the analyte has a
 * navigation; the compute row is referenced by its bare id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ComplexValueAnalyte : ICreate, IUpdate, ISoftDelete
{        
    public int id_complex_value_analyte { get; set; } 
    public int id_complex_analyte_compute { get; set; }  
    public int id_analyte {get; set;}   
    public string? variable {get; set;} 
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_analyte")]
    public Analyte? Analyte { get; set; } 
}
