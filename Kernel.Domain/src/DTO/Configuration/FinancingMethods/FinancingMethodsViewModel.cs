/*
 * A financing method's id and name; Required on the int id is met by 0.
 */
using System.ComponentModel.DataAnnotations;
namespace Kernel.Domain.DTO.Configuration.FinancingMethods;

public class FinancingMethodsViewModel
{
    [Required]
    public int id_financing_methods { get; set; }
    [Required]
    public string? name { get; set; }
}
