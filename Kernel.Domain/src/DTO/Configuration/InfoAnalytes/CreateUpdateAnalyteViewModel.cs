/*
 * Input for creating or editing an info analyte by id, name and code, with an is_interfaced flag.
 */
namespace Kernel.Domain.DTO.Configuration.InfoAnalytes;
public class CreateUpdateAnalyteViewModel
{
    public int id_info_analyte { get; set; }
    public string? name { get; set; }
    public string? code { get; set; }
    public bool is_interfaced { get; set; }
}
