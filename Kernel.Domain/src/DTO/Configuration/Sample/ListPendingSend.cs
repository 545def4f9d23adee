/*
 * Same shape as ListPendingSample except that the last field is a pending string instead of a bool
 * status.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ListPendingSend
    {
        public string nim { get; set; }
        public string cancellations { get; set; }
        public string initFech { get; set; }
        public string finallyFech { get; set; }
        public string pending { get; set; }
    }
}
