/*
 * Wraps a single response message string.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class ResponseImagenology
{
    public string? response_msg { get; set; }
}
