/*
 * A predefined text that belongs to a TypePrecodedText, with order_precoded_text giving its
 * position. The type id is non-nullable, so every row needs one.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class PrecodedText
    {
        public int id_precoded_text { get; set; }
        public int id_type_precoded_text { get; set; }
        public int order_precoded_text { get; set; }
        public string? text { get; set; }

        [ForeignKey("id_type_precoded_text")] public TypePrecodedText? TypePrecodedText { get; set; }
    }
}
