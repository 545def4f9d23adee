/*
 * Pairs one exam id with the list of indications to create for it.
 */
namespace Kernel.Domain.DTO.Configuration.Exams;
public class CreateIndicationExamViewModel
{
    public int id_exam { get; set; }
    public List<IndicationsView>? ListIndications { get; set; }
}
