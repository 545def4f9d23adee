/*
 * Input for linking an exam or profile to an external laboratory at a price, with its reception
 * windows; id_exam and id_profile are both non-nullable, so an omitted one arrives as 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;

public class CreateViewModel
{
    [Required]
    public int id_external_laboratory { get; set; }
    public int? id_external_laboratory_test { get; set; }
    public int id_exam { get; set; }
    public int id_profile { get; set; }
    [Column(TypeName = "18,4")]
    public decimal price { get; set; }
    public List<CreateListExternalLaboratoryTestReceptions>? listExternalLaboratoryTestReceptions { get; set; }
}
