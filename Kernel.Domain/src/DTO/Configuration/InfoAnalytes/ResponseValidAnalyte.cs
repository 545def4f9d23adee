/*
 * Reports whether an analyte action is valid, with a message.
 */
namespace Kernel.Domain.DTO.Configuration.InfoAnalytes;
public class ResponseValidAnalyte
{
    public bool valid_action { get; set; }
    public string? message { get; set; }
}
