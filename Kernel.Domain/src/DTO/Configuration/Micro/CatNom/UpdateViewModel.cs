/*
 * Input for editing a CatNom entry chosen by id_mic_nom, with the same name, description and
 * estatus fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.CatNom
{
    public class UpdateViewModel
    {
        public int id_mic_nom { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool estatus { get; set; }
    }
}
