/*
 * Input for editing an external laboratory test: its ids, the exam or profile it covers, its price
 * record and price, and the reception windows to update, each with its own reception id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
public class UpdateExternalLaboratoryTests
{
    [Required]
    public int id_external_laboratory_test { get; set; }
    [Required]
    public int id_external_laboratory { get; set; }
    public int? id_exam { get; set; }
    public int? id_profile { get; set; }
    public int id_external_laboratory_test_price { get; set; }
    [Column(TypeName = "18,4")]
    public decimal price { get; set; }
    public List<UpdateListExternalLaboratoryTestReceptions>? listExternalLaboratoryTestReceptions { get; set; }
}
