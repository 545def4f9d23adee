/*
 * Input for creating a rate with a name, abbreviation and default flag, optionally tied to a
 * commercial line, branch and rate type.
 */
namespace Kernel.Domain.DTO.Configuration.Rates
{
    public class CreateViewModel
    {
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int? id_type_rate { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool default_rate { get; set; }
    }
}
