/*
 * One stored reception window; days stay a string while from and to are TimeSpan values, which
 * Required never rejects since they cannot be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
public class ListExternalLaboratoryTestReceptions
{
    [Required]
    public int id_external_laboratory_test_reception { get; set; }
    [Required]
    public int id_external_laboratory_test { get; set; }
    [Required]
    public string? days_of_week { get; set; }
    [Required]
    public TimeSpan from { get; set; }
    [Required]
    public TimeSpan to { get; set; }
}
