/*
 * Input for creating a material: name, description, abbreviation and the habilitado flag, none of
 * them validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Materials
{
    public class CreateMaterialViewModel
    {
        public string name { get; set; }
        public string description { get; set; }
        public string abbreviation { get; set; }
        public bool habilitado { get; set; }
    }
}
