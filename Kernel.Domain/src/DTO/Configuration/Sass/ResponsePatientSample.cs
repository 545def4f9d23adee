/*
 * Wraps a list of ListFilterSamplePatient rows from the WorkOrder DTO namespace.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;

namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ResponsePatientSample
    {
        public List<ListFilterSamplePatient> lista_pruebas { get; set; }
    }
}
