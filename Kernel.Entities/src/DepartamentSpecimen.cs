/*
 * Links a departament id to a Specimen. Only the specimen has a navigation, so id_departament is a
 * bare number.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;
    public class DepartamentSpecimen : ICreate, IUpdate, ISoftDelete
    {
        public int id_departament_specimen { get; set; }
        public int id_departament { get; set; }
        /// <summary>
        /// Both ids are non-nullable ints; a row that never had them set holds 0 for each.
        /// </summary>
        public int id_specimen { get; set; }
        
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_specimen")]
        public Specimen? Specimen { get; set; }

    }
