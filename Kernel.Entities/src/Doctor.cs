/*
 * Stores a doctor with a required name and specialty, an optional license, phone, address and
 * email, and a nullable commercial-partner flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

public class Doctor : ICreate, IUpdate, ISoftDelete
{
    [Required]    
    public int id_doctor {get; set;}
    [Required]    
    public int id_specialty {get; set;}
    [Required]    
    public string name {get; set;} = null!;
    public string? professional_license {get; set;}
    public string? phone {get; set;}
    public string? address {get; set;}
    public string? email {get; set;}
    /// <summary>
    /// Because isCommercialPartner is nullable, an unset value stays null rather than becoming
    /// false.
    /// </summary>
    public bool? isCommercialPartner{get; set;}

    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    [ForeignKey("id_specialty")]
    public Specialty? Specialty { get; set; }

}
