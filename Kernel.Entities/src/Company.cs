/*
 * Represents a client company: its code, name and turn, flags for maquila, sending results and
 * microsite, microsite credentials, block state, category, requirements text and its list of
 * business names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class Company : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_company {get; set;}
    [Required]    
    public int id_company_turn {get; set;}
    [Required]    
    public string code {get; set;} = null!;
    [Required]    
    public string name {get; set;} = null!;
    [Required]    
    public bool is_maquila {get; set;}
    [Required]    
    public DateTime customer_since {get; set;}
    [Required]    
    public bool send_results_pacient {get; set;}
    public string? results_email { get; set; }
    public string? logo { get; set; }
    public string? phone_number { get; set; }
    public bool microsite {get; set;}
    public string? username {get; set;}
    /// <summary>
    /// The hash and the salt are both nullable byte arrays, so a company can have no stored
    /// password.
    /// </summary>
    public byte[]? password_hash {get; set;}
    public byte[]? password_salt {get; set;}
    public int category { get; set; }
    /// <summary>
    /// is_block is an int, not a bool, and CompanyStatusChange holds the same int field for each
    /// company.
    /// </summary>
    [Required]    
    public int is_block { get; set; }
    public bool consecutive_number { get; set; }
    /// <summary>
    /// is_requirements is a nullable bool, so it can be true, false or unset, apart from the
    /// requirements text itself.
    /// </summary>
    public bool? is_requirements { get; set; }
    
    public string? requirements { get; set; }
    public string? password_microsite { get; set; }

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_company_turn")]
    public CompanyTurn? companyTurn { get; set; }

    /// <summary>
    /// CompanyBusinessName starts as null despite its non-nullable type and has a value only once
    /// it is loaded or assigned.
    /// </summary>
    public IList<CompanyBusinessName> CompanyBusinessName { get; set; } = null!;

}
