/*
 * A morphology with a name and a nullable id, so the id may be absent.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.Morphologys
{
    public class MorphologyViewModel
    {
        public int? id_mic_morphology { get; set; }
        public string morphology { get; set; }
    }
}
