/*
 * Id and text of a precoded result option.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class PrecodedTextCapture
    {
        public int id_precoded_text { get; set; }
        public string text { get; set; }
    }
}
