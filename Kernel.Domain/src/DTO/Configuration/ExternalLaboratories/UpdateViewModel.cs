/*
 * Input for editing an external laboratory: the create fields plus id_external_laboratory to pick
 * the record. Required on the int ids and cp is met by their default 0, so only the string fields
 * are checked for presence.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;
public class UpdateViewModel
{
    [Required]
    public int id_external_laboratory { get; set; }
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
