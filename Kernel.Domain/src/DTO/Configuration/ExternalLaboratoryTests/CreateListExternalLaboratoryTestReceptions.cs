/*
 * Input for one reception window of an external laboratory test price. Days and times are strings,
 * and Required rejects them when null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
public class CreateListExternalLaboratoryTestReceptions
{
    public int? id_external_reception { get; set; }
    public int? id_external_laboratory_test_price { get; set; }
    [Required]
    public string? days_of_week { get; set; }
    [Required]
    public string? from { get; set; }
    [Required]
    public string? to { get; set; }
}
