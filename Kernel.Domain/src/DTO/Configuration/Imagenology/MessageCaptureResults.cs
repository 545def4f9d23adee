/*
 * A message plus the exams left without captured results.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class MessageCaptureResults
{
    public string? mensaje { get; set; }
    public List<ListExamsNotCaptureResult>? examenes_sin_capturar { get; set; }
}
