/*
 * Input for one reception window of an external laboratory test, with times and days held as
 * strings.
 */
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;

public class CreateNewRangesModel
{
    public int? id_external_laboratory_test_reception { get; set; }
    public string? from { get; set; }
    public string? to { get; set; }
    public string? days_of_week { get; set; }
}
