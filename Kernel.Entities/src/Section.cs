/*
 * Configures a section: its name and abbreviation, flags for reception, racks, imagenology, micro
 * and the no-process mode, and the SubSection rows that point to it through id_section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Section : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_section { get; set; }
        /// <summary>
        /// id_area and id_dalvetix_section are nullable ids with no navigation property, so a
        /// section can exist without either link.
        /// </summary>
        public int? id_area { get; set; }
        public int? id_dalvetix_section { get; set; }
        public bool status_section{ get; set; }
        [Required]
        public string? name { get; set; }
        [Required]
        public string? abbreviation { get; set; }
        [Required]
        public bool enable_reception { get; set; }
        public bool enable_racks { get; set; }
        public bool is_imagenology { get; set; }
        public bool is_micro { get; set; }
        /// <summary>
        /// A section whose samples go through no process: their aliquots are made on tracking.
        /// </summary>
        public bool without_proccess { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// subsections is virtual, so lazy-loading proxies can fill it on first access when they
        /// are enabled. SubSection.section is the other side of this relation.
        /// </summary>
        public virtual IList<SubSection> subsections { get; set; }
    }
}
