/*
 * Stores an is_block value for one Company, with creation, update and deletion times. It uses the
 * same int type as the field on Company.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CompanyStatusChange : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_company_status_change {get; set;}
    [Required]    
    public int id_company {get; set;}
    [Required]    
    public int is_block { get; set; }
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_company")]
    public Company? Company { get; set; }
}
