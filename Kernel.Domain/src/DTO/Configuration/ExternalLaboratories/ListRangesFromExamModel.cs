/*
 * One reception window of an external laboratory for an exam; from always holds a value, while to
 * is nullable and may be missing.
 */
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;

public class ListRangesFromExamModel
{
    public int id_external_laboratory_test_reception { get; set; }
    public int id_external_laboratory { get; set; }
    public int id_exam { get; set; }
    public string? days_of_week { get; set; }
    public TimeSpan from { get; set; }
    public TimeSpan? to { get; set; }
}
