/*
 * Price chart filter with a required from date string, an optional to that starts as null, and an
 * exam or profile id.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Reports
{
    public class ChartPriceViewModel
    {        
        [Required]
        public string from { get; set; }
        public string to { get; set; } = null;
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
	}
}
