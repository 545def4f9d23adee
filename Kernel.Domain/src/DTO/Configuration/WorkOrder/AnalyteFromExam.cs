/*
 * Carries one analyte's id, type id and code plus print styling: independent bold, italic and
 * underline flags and an integer print_format_transform.
 */
#nullable disable
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class AnalyteFromExam
    {
        public int id_analyte { get; set; }
        public int id_type_analyte { get; set; }
        public string code { get; set; }
        public bool print_bold_font { get; set; }
        public bool print_italics_font { get; set; }
        public bool print_underlined_font { get; set; }
        public int print_format_transform { get; set; }

    }
}
