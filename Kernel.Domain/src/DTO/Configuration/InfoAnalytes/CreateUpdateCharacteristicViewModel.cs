/*
 * Same id, name and code as the analyte input, without the interfaced flag.
 */
namespace Kernel.Domain.DTO.Configuration.InfoAnalytes;

public class CreateUpdateCharacteristicViewModel
{
    public int id_info_analyte { get; set; }
    public string? name { get; set; }
    public string? code { get; set; }
}
