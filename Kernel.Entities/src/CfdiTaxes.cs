/*
 * Stores one tax line of a CFDI, with its tax, factor type, rate and amount, and links it to the
 * parent Cfdi through id_cfdi.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CfdiTaxes : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_cfdi_tax {get; set;}
    [Required]    
    public int id_cfdi {get; set;}
    public string? tax {get; set;}
    public string? factor_type {get; set;}
    /// <summary>
    /// rate is a nullable float but amount is a non-nullable double, so a row can carry an amount
    /// with no rate.
    /// </summary>
    public float? rate {get; set;}
    public double amount {get; set;}
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_cfdi")]
    public Cfdi? Cfdi {get; set;}

}
