/*
 * One consent list row with nim, name and surnames, and a date kept as a string rather than a
 * DateTime.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ListConsentInformedSample
    {
        public string nim { get; set; }
        public string name { get; set; }
        public string surnames { get; set; }
        public string date { get; set; }

    }
}
