/*
 * A bacterium with its gram value, an optional morphology id and name, and the antibiograms linked
 * to it.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Micro.Bacteriums
{
    /// <summary>
    /// A slim antibiogram with only an id and a name, separate from the fuller class in the
    /// Antibiograms namespace.
    /// </summary>
    public class AntibiogramViewModel
    {
        public int id_mic_antibiogram { get; set; }
        public string antibiogram { get; set; }
    }
    public class BacteriumViewModel
    {
        public int id_mic_bacterium { get; set; }
        public string bacterium { get; set; }
        public string gram { get; set; }
        public int? id_mic_morphology { get; set; }
        public string name_morphology { get; set; }
        public List<AntibiogramViewModel> antibiograms { get; set; }
    }
}
