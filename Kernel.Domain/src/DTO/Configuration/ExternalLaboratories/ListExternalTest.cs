/*
 * Assigns reception windows to one exam at one external laboratory.
 */
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;
public class ListExternalTest
{
    public int id_exam { get; set; }
    public int id_external_laboratory { get; set; }
    public List<CreateNewRangesModel>? listRanges { get; set; }
}
