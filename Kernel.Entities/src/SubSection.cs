/*
 * Describes a subsection that belongs to one Section through the required id_section.
 * Section.subsections is the list that holds these rows from the parent side.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SubSection : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_subsection { get; set; }
        [Required]
        public int id_section { get; set; }
        [Required]
        public string? name { get; set; }
        /// <summary>
        /// abbreviation is the only optional text here, unlike Section, where both name and
        /// abbreviation are required.
        /// </summary>
        public string? abbreviation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        [ForeignKey("id_section")]
        public Section  section { get; set; }
    }
}
