/*
 * Pairs a component id with its name; here the id is a string, not an int.
 */
namespace Kernel.Domain.DTO.Configuration.Loincs;

public class LoincViewModel
{
    public string id_component { get; set; }
    public string component { get; set; }
}
