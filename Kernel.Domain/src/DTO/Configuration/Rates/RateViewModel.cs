/*
 * Rate read model. It holds the rate's own ids, name, abbreviation and default flag, plus nullable
 * display fields from its commercial line (short and long name, theme color) and from its rate
 * type (name, abbreviation).
 */
namespace Kernel.Domain.DTO.Configuration.Rates
{
    public class RateViewModel
    {
        public int id_rate { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int? id_type_rate { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool default_rate { get; set; }
        public string? short_name_commercial_line { get; set; }
        public string? long_name_commercial_line { get; set; }
        public string? theme_color_commercial_line { get; set; }
        public string? name_type_rate { get; set; }
        public string? abbreviation_type_rate { get; set; }
    }
}
