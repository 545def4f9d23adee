/*
 * Groups captured exam results under one nim.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class CaptureResultsFromNim
{
    public string? nim { get; set; }
    public List<CaptureResultsExams>? examenes { get; set; }
}
