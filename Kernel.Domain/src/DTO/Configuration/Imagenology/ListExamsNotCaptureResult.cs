/*
 * Names one exam whose result was not captured.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class ListExamsNotCaptureResult
{
    public string? examen { get; set; }
}
