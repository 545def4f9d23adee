/*
 * Returns a precoded text with its type id and type name side by side.
 */
namespace Kernel.Domain.DTO.Configuration.PrecodedTexts
{
    public class PrecodedTextViewModel
    {
        public int id_precoded_text { get; set; }
        public int id_type_precoded_text { get; set; }
        public string type_name { get; set; }
        public string text { get; set; }
    }
}
