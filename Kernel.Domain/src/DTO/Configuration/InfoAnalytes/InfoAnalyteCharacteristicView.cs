/*
 * Read shape of an info analyte: id, name, codes, interfaced flag, and a nullable is_analyte that
 * may be unset.
 */
namespace Kernel.Domain.DTO.Configuration.InfoAnalytes;

public class InfoAnalyteCharacteristicView
{
    public int id_info_analyte { get; set; }
    public string? name { get; set; }
    public string? code { get; set; }
    public string? app_code { get; set; }
    public bool is_interfaced { get; set; }
    public bool? is_analyte { get; set; }
}
