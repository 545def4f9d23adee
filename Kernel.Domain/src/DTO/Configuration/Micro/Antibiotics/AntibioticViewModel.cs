/*
 * One antibiotic with its id, its name, and a group id that may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.Antibiotics
{
    public class AntibioticViewModel
    {
        public int id_mic_antibiotic { get; set; }
        public string antibiotic { get; set; }
        public int? id_mic_antibiotic_group { get; set; }
    }
}
