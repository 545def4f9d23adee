/*
 * Groups a nim, a cancellations string, start and end dates as text, and a bool status.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ListPendingSample
    {
        public string nim { get; set; }
        public string cancellations { get; set; }
        public string initFech { get; set; }
        public string finallyFech { get; set; }
        public bool status { get; set; }
    }
}
