/*
 * A work order row: id, NIM, branch name, date as text and patient name.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class ListWorkOrders
{
    public int id_work_order { get; set; }
    public string nim { get; set; }
    public string name_branch { get; set; }
    public string date_work_order { get; set; }
    public string name_patient { get; set; }
}
