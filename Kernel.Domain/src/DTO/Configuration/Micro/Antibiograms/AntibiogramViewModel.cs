/*
 * An antibiogram with its is_cim flag and the antibiotics it lists, where each antibiotic has an
 * id, a name and an optional group id.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Micro.Antibiograms
{
    public class AntibiogramViewModel
    {
        public int id_mic_antibiogram { get; set; }
        public string antibiogram { get; set; }
        public bool is_cim { get; set; }
        public List<AntibioticViewModel> antibiotics { get; set; }
    }
    /// <summary>
    /// This is a separate type from the class of the same name in the Antibiotics namespace.
    /// </summary>
    public class AntibioticViewModel
    {
        public int id_mic_antibiotic { get; set; }
        public int? id_mic_antibiotic_group { get; set; }
        
        public string antibiotic { get; set; }
    }
}
