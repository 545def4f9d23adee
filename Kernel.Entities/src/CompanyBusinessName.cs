/*
 * Holds one billing identity of a Company: RFC, business name, full address with state and
 * municipality, postal code, phone, email and tax regime, plus whether it is the company's
 * default.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class CompanyBusinessName : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_company_business_name {get; set;}
    [Required]    
    public int id_company {get; set;}
    [Required]    
    public int id_state {get; set;}
    [Required]    
    public int id_municipality {get; set;}
    [Required]    
    public int id_tax_regime {get; set;}
    [Required]    
    public string rfc {get; set;} = null!;
    [Required]    
    public string business_name {get; set;} = null!;
    [Required]    
    public string address {get; set;} = null!;
    [Required]    
    public string colony {get; set;} = null!;
    /// <summary>
    /// cp is an int, so a postal code with leading zeros loses them: 01000 is stored as 1000.
    /// CommercialLine keeps its cp as a string.
    /// </summary>
    [Required]    
    public int cp {get; set;}
    [Required]    
    public string phone {get; set;} = null!;
    [Required]    
    public string email { get; set; } = null!;
    [Required]    
    public bool is_default { get; set; }

    /// <summary>
    /// type_person is an int here but a bool in CommercialLine, so values cannot be copied between
    /// them unchanged.
    /// </summary>
    public int type_person { get; set; }
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_company")]
    public Company? Company { get; set; }
    [ForeignKey("id_state")]
    public State? State { get; set; }
    [ForeignKey("id_municipality")]
    public Municipality? Municipality { get; set; }
    /// <summary>
    /// Both this class and CommercialLine point at CfdiCatalogs.TaxRegime, but here the id is
    /// required.
    /// </summary>
    [ForeignKey("id_tax_regime")]
    public CfdiCatalogs.TaxRegime? TaxRegime { get; set; }

}
