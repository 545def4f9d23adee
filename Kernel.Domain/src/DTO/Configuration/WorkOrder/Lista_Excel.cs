/*
 * Holds nombre, company, an integer consecutivo and a nim string.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class Lista_Excel
    {
        public string nombre { get; set; }
        public string company { get; set; }
        public int consecutivo { get; set; }
        public string nim { get; set; }

    }
}
