/*
 * One reception window in an update; unlike the listing shape, from and to arrive as strings, and
 * Required rejects null or empty text.
 */
using System.ComponentModel.DataAnnotations;
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;

public class UpdateListExternalLaboratoryTestReceptions
{
    [Required]
    public int id_external_laboratory_test_reception { get; set; }
    [Required]
    public int id_external_laboratory_test { get; set; }
    [Required]
    public string? days_of_week { get; set; }
    [Required]
    public string? from { get; set; }
    [Required]
    public string? to { get; set; }
}
