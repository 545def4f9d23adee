/*
 * Defines a company turn by required code and name. Company references it through id_company_turn
 * and its companyTurn navigation.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration;

public class CompanyTurn : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_company_turn {get; set;}
    [Required]    
    public string code {get; set;} = null!;
    [Required]    
    public string name {get; set;} = null!;

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

}
