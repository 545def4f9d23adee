/*
 * Input for creating a CatNom entry: name, description and the estatus flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.CatNom
{
    public class CreateViewModel
    {
        public string name { get; set; }
        public string description { get; set; }
        public bool estatus { get; set; }
    }
}
