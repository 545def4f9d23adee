/*
 * Input naming a company, agreement, period, commercial line, branch and user by id; none is
 * nullable, so any one left out binds as 0.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

public class CreateViewModelClient
{
    public int id_company { get; set; }
    public int id_agreement { get; set; }
    public int id_period { get; set; }
    public int id_commercial_line { get; set; }
    public int id_branch { get; set; }
    public int id_user { get; set; }
}
