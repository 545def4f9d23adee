/*
 * Lists an exam offered by an external laboratory with its price and reception windows. from and
 * to are strings here, while each ListRanges entry holds them as TimeSpan.
 */
namespace Kernel.Domain.DTO.Configuration.ExternalLaboratories;

public class ListExamsModel
{
    public int id_external_laboratory_test { get; set; }
    public int id_external_laboratory { get; set; }
    public int id_price { get; set; }
    public int id_exam { get; set; }
    public string? code_exam { get; set; }
    public string? name_exam { get; set; }
    public double price { get; set; }
    public string? from { get; set; }
    public string? to { get; set; }
    public List<ListRangesFromExamModel>? ListRanges { get; set; }

}
