/*
 * One exam's result by code, with its result text and image strings.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class CaptureResultsExams
{
    public string? code { get; set; }
    public string? resultado { get; set; }
    public List<string>? imagenes { get; set; }
}
