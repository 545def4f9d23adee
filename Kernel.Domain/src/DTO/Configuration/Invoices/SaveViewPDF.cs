/*
 * A base64 PDF kept with its invoice UUID and folio.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;
public class SaveViewPDF
{
    public string? base64 { get; set; }
    public string? UUID { get; set; }
    public string? folio { get; set; }
}
