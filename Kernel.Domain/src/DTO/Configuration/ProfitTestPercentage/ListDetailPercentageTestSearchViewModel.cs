/*
 * Search filter choosing a commercial line and a section. An omitted field binds to 0, which
 * Required still accepts.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.ProfitTestPercentage
{
    public class ListDetailPercentageTestSearchViewModel
    {
        [Required]
        public int id_commercial_line { get; set; }
        [Required]
        public int id_section { get; set; }
    }
}
