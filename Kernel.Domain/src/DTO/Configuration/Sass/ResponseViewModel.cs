/*
 * Returns a patient sample-collection entity together with its list of collection exam entities.
 */
using Kernel.Entities.Configuration;
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ResponseViewModel
    {
        public PatientSampleCollection paciente { get; set; }
        public List<PatientSampleCollectionExam> lista_pruebas { get; set; }
    }
}
