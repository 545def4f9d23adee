/*
 * Lists one analyte by id, name and code with a textual status.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListAnalitesNotValidation
    {
        public int id_analyte { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string status { get; set; }
    }
}
