/*
 * Filters a history lookup by type and by start and end dates held as strings.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class GetListHistoric
    {
        public string type { get; set; }
        public string date_init { get; set; }
        public string date_end { get; set; }
    }
}
