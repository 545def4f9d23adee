/*
 * A material as listed or returned: the creation fields plus its id_material, with no validation
 * attributes on any property.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Materials
{
    public class MaterialViewModel
    {
        public int id_material { get; set; }
        public string name { get; set; }
        
        public string description { get; set; }
        public string abbreviation { get; set; }
        public bool habilitado { get; set; }
    }
}
