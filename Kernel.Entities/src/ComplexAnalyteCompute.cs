/*
 * Holds a compute string and an optional unit id for one Analyte. ComplexValueAnalyte rows refer
 * to it through id_complex_analyte_compute.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ComplexAnalyteCompute : ICreate, IUpdate, ISoftDelete
{
    public int id_complex_analyte_compute { get; set; }
    public int id_analyte {get; set;}
    /// <summary>
    /// id_unit has no navigation here.
    /// </summary>
    public int? id_unit { get; set; }  
    public string? compute {get; set;}
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }  

    [ForeignKey("id_analyte")]
    public Analyte? Analyte { get; set; } 
}
