/*
 * Work-sheet query: two dates, section, exam, commercial line and branch ids, an integer nim
 * range, the checkTypePrint text, section and branch lists, and a nim text.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkSheetDayViewModel
    {
        public DateTime date { get; set; }
        public DateTime date2 { get; set; }
        public int id_section { get; set; }
        /// <summary>
        /// The range bounds are ints while nim is text, so comparing a nim with them requires
        /// parsing it first.
        /// </summary>
        public int init_range_nim { get; set; }
        public int end_range_nim { get; set; }
        public List<ListSectionsWorkSheetDay> list_sections { get; set; }
        public int id_exam { get; set; }
        public string? checkTypePrint { get; set; }
        public int id_commercial_line { get; set; }
        public int id_branch { get; set; }
        public List<ListBranches> list_branches { get; set; }
        public string nim { get; set; }
    }
}
