/*
 * A laboratory process with a code, a name and flags for operability, for treatment and for
 * automatic validation of one or all results.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Process
    {
        public int id_process { get; set; }
        public bool automatic_validate { get; set; }
        public bool automatic_validate_all { get; set; }
        public string? code { get; set; }
        /// <summary>
        /// Nullable, so a process may belong to no section. In that case the Section navigation
        /// stays null.
        /// </summary>
        public int? id_section { get; set; }
        public bool is_operative { get; set; }
        public string? name { get; set; }
        public bool without_treatment { get; set; }

        [ForeignKey("id_section")] public Section? Section { get; set; }
    }
}
