/*
 * A culture with its id, its name and a list of bacteria, each given only by id and name.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;


namespace Kernel.Domain.DTO.Configuration.Micro.Cultures
{
    /// <summary>
    /// Slimmer than the BacteriumViewModel in the Bacteriums namespace, with no gram, morphology or
    /// antibiograms.
    /// </summary>
    public class BacteriumViewModel
    {
        public int id_mic_bacterium { get; set; }
        public string bacterium { get; set; }
        
    }
    public class CultureViewModel
    {
        public int id_mic_culture { get; set; }
        public string culture { get; set; }
        public List<BacteriumViewModel> bacteriums { get; set; }
    }
}
