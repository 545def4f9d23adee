/*
 * Join row placing a bacterium under a culture, with an integer order.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration.Micro
{
    public class CultureBacterium : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_culture_bacterium { get; set; }
        public int order { get; set; }
        public int id_mic_culture { get; set; }
        public int id_mic_bacterium { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        /// <summary>
        /// Only the bacterium side has a navigation; the culture is reached by id_mic_culture
        /// alone.
        /// </summary>
        [ForeignKey("id_mic_bacterium")] public Bacterium Bacterium { get; set; }
    }
}
