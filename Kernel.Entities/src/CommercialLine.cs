/*
 * Describes a commercial line: required short and long names, RFC and theme color, an optional
 * postal code and tax regime, a person-type flag and its list of branches.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CommercialLine : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_commercial_line {get; set;}
    /// <summary>
    /// Optional; null when the line has no id_dalvetix_commercial_line value.
    /// </summary>
    public int? id_dalvetix_commercial_line { get; set; }
    [Required]    
    public string short_name {get; set;} = null!;
    [Required]    
    public string long_name {get; set;} = null!;
    /// <summary>
    /// For validation, a Required string rejects null and, by default, an empty string as well.
    /// </summary>
    [Required]    
    public string rfc {get; set;} = null!;
    [Required]    
    public string theme_color {get; set;} = null!;
    public string? cp { get; set; }
    public int? id_tax_regime { get; set; }
    public bool type_person { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    /// <summary>
    /// Branches starts as null despite its non-nullable type and has a value only once it is loaded
    /// or assigned.
    /// </summary>
    public virtual IList<Branch> Branches { get; set; } = null!;

    /// <summary>
    /// TaxRegime is resolved through id_tax_regime; when that id is null, the line has no regime.
    /// </summary>
    [ForeignKey("id_tax_regime")]
    public CfdiCatalogs.TaxRegime? TaxRegime { get; set; }

}
