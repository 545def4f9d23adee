/*
 * Join row linking one antibiogram to one antibiotic, with an integer order kept for that pairing.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration.Micro
{
    public class AntibiogramAntibiotic: ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_antibiogram_antibiotic { get; set; }
        public int order { get; set; }
        public int id_mic_antibiogram { get; set; }
        public int id_mic_antibiotic { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// Each [ForeignKey] names the id its navigation is read through. Both ids are
        /// non-nullable, so both links are required.
        /// </summary>
        [ForeignKey("id_mic_antibiogram")] public Antibiogram Antibiogram { get; set; }
        [ForeignKey("id_mic_antibiotic")] public Antibiotic Antibiotic { get; set; }

    }
}
