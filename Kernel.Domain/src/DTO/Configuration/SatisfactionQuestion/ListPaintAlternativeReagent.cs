/*
 * One option of an alternative question, with optional text and value, two raw image byte arrays
 * that may be null, and selected_response marking whether it was chosen.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListPaintAlternativeReagent
    {
        public int id_alternative_reagent { get; set; }
        public int id_alternative_question { get; set; }
        public string? reagent { get; set; }
        public int? numeric_value { get; set; }
        public byte[]? background_image { get; set; }
        public byte[]? cover_background_image { get; set; }
        public bool selected_response { get; set; }
    }
}
