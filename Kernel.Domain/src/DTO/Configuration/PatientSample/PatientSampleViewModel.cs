
/*
 * An empty class with no properties, so it serializes as an empty object.
 */
#nullable disable
namespace Kernel.Domain.DTO.Configuration.PatientSample
{
    public class PatientSampleViewModel
    {
    }
}
