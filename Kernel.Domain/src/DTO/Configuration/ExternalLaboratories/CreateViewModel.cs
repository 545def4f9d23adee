/*
 * Input for registering an external laboratory: location ids, code, names, rfc, contact and
 * address fields, validated through DataAnnotations.
 */
using System.ComponentModel.DataAnnotations;
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;

public class CreateViewModel
{
    /// <summary>
    /// Required on the int fields id_state, id_municipality and cp is met by 0, so it does not
    /// catch their absence.
    /// </summary>
    [Required]
    public int id_state { get; set; }
    [Required]
    public int id_municipality { get; set; }
    [Required]
    public string? code { get; set; }
    [Required]
    public string? name { get; set; }
    [Required]
    public string? business_name { get; set; }
    [Required]
    public string? rfc { get; set; }
    public string? phone { get; set; }
    [Required]
    public string? address { get; set; }
    [Required]
    public string? colony { get; set; }
    [Required]
    public int cp { get; set; }
    public string? email { get; set; }
    public string? web_site { get; set; }
}
