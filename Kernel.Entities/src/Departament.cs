/*
 * Defines a named departament inside an Area, with an optional use_consent flag and creation,
 * update and deletion times.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration;

    public class Departament : ICreate, IUpdate, ISoftDelete
    {
        public int id_departament { get; set; }
        public int id_area { get; set; }
        public string name { get; set; } = null!;
        /// <summary>
        /// Because use_consent is a nullable bool, null is a third state apart from true and false.
        /// </summary>
        public bool? use_consent{ get; set; }

        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_area")]
        public Area? Area { get; set; }

    }
