/*
 * Id and name of one machine model.
 */
namespace Kernel.Domain.DTO.Configuration.MachineModel;

public class GetMachineModelByCompanyModel
{
    public int id_machine_model { get; set; }
    public string name_machine_model { get; set; }
}
