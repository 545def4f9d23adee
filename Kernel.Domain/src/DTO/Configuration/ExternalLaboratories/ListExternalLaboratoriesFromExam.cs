/*
 * Lists an external laboratory linked to an exam, with codes, names and an is_default flag;
 * Required on its int id is met by 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;

public class ListExternalLaboratoriesFromExam
{
    [Required]
    public int id_external_laboratory { get; set; }
    public string? code { get; set; }
    public string? name { get; set; }
    public string? business_name { get; set; }
    public string? rfc { get; set; }
    public bool is_default { get; set; }
}
