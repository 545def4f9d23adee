/*
 * A rate's name, abbreviation and default flag, without any ids.
 */
namespace Kernel.Domain.DTO.Configuration.Rates
{
    public class FindRateViewModel
    {
        public string name { get; set; }
        public string abbreviation { get; set; }
        public bool default_rate { get; set; }
    }
}
