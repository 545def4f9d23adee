/*
 * Catalog row for a bacterium, with optional gram text and an optional morphology link.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration.Micro
{
    public class Bacterium : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_bacterium { get; set; }
        public string bacterium { get; set; }
        public string? gram { get; set; }
        public int? id_mic_morphology { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        /// <summary>
        /// Read through the nullable id_mic_morphology, so when that id is null there is no
        /// morphology to load and this stays null.
        /// </summary>
        [ForeignKey("id_mic_morphology")] public Morphology Morphology { get; set; }
    }
}
