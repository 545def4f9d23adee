/*
 * Pairs a branch name with its total_count.
 */
namespace Kernel.Domain.DTO.Configuration.MachineModel;

public class GetMachineCount
{
    public string name_branch { get; set; }
    public int total_count { get; set; }
}
