/*
 * Join row pairing a bacterium with an antibiogram. Both ids are non-nullable, and each
 * [ForeignKey] names the id its navigation is read through.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration.Micro
{
    public class BacteriumAntibiogram: ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_bacterium_antibiogram { get; set; }

        public int id_mic_bacterium { get; set; }
        public int id_mic_antibiogram { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_mic_bacterium")] public Bacterium Bacterium { get; set; }
        [ForeignKey("id_mic_antibiogram")] public Antibiogram Antibiogram { get; set; }
    }
}
