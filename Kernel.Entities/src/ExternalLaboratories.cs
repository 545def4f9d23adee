/*
 * Stores an external laboratory: code, name, business name, RFC, address, colony, postal code,
 * state and municipality, with an optional phone, email and web site. Exam points at it through
 * id_external_laboratory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class ExternalLaboratories : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_external_laboratory { get; set; }
    [Required]    
    public int id_state { get; set; }
    [Required]    
    public int id_municipality { get; set; }
    /// <summary>
    /// For validation, each Required string here rejects null and, by default, an empty string as
    /// well.
    /// </summary>
    [Required]    
    public string code { get; set; } = null!;
    [Required]    
    public string name { get; set; } = null!;
    [Required]    
    public string business_name { get; set; } = null!;
    [Required]    
    public string rfc { get; set; } = null!;
    public string? phone { get; set; }
    [Required]    
    public string address { get; set; } = null!;
    [Required]    
    public string colony { get; set; } = null!;
    /// <summary>
    /// cp is an int, so leading zeros are lost: 01000 is stored as 1000.
    /// </summary>
    [Required]    
    public int cp { get; set; }
    public string? email { get; set; }
    public string? web_site { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_state")]
    public State? State { get; set; }
    [ForeignKey("id_municipality")]
    public Municipality? Municipality { get; set; }

}
