/*
 * Section id and name offered during result capture.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class SectionCapture
    {
        public int id_section { get; set; }
        public string name { get; set; }
    }
}
