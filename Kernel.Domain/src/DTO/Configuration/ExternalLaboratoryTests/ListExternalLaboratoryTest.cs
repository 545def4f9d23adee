/*
 * Listing row of an external laboratory test: the exam or profile, each with a nullable id, its
 * code and name, its price record and its reception windows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
public class ListExternalLaboratoryTest
{
    [Required]
    public int id_external_laboratory_test { get; set; }
    [Required]
    public int id_external_laboratory { get; set; }
    public int? id_exam { get; set; }
    public int? id_profile { get; set; }
    public string? code_profile_exam { get; set; }
    public string? name_profile_exam { get; set; }
    public int id_external_laboratory_test_price { get; set; }
    /// <summary>
    /// The Column attribute gives the store type name as written; it has effect only where a mapper
    /// reads annotations from this class.
    /// </summary>
    [Column(TypeName = "18,4")]
    public decimal price { get; set; }
    public List<ListExternalLaboratoryTestReceptions>? listExternalLaboratoryTestReceptions { get; set; }
}
