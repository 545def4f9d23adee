/*
 * Output shape of an external laboratory: the create fields plus its id and the names of its state
 * and municipality beside their ids.
 */
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;
public class ExternalLaboratoriesViewModel
{
    public int id_external_laboratory { get; set; }
    public int id_state { get; set; }
    public int id_municipality { get; set; }
    public string? name_state { get; set; }
    public string? name_municipality { get; set; }
    public string? code { get; set; }
    public string? name { get; set; }
    public string? business_name { get; set; }
    public string? rfc { get; set; }
    public string? phone { get; set; }
    public string? address { get; set; }
    public string? colony { get; set; }
    public int cp { get; set; }
    public string? email { get; set; }
    public string? web_site { get; set; }
}
