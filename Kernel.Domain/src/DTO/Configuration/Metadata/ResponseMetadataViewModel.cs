/*
 * Status, message and code of a metadata response, all kept as strings.
 */
namespace Kernel.Domain.DTO.Configuration.Metadata
{
    public class ResponseMetadataViewModel
    {
        public string ResponseStatus { get; set; }
        public string ResponseMessage { get; set; }
        public string ResponseCode { get; set; }
    }
}
