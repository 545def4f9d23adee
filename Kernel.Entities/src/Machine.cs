/*
 * Maps a machine, identified by serial number, to its model, branch and section, each resolved
 * through a ForeignKey navigation. It also holds a status_machine flag and an id_dalvetix_machine
 * value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Machine : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_machine { get; set; }
        [Required]
        public int id_machine_model { get; set; }
        [Required]
        public int id_branch { get; set; }
        [Required]
        public int id_section { get; set; }
        [Required]
        public string serial_number { get; set; }
        public bool status_machine { get; set; }
        /// <summary>
        /// id_dalvetix_machine starts at 0 on new objects, is not marked Required and has no
        /// navigation.
        /// </summary>
        public int id_dalvetix_machine { get; set; } = 0;
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        [ForeignKey("id_machine_model")]
        public MachineModel? MachineModel { set; get; }
        [ForeignKey("id_branch")]
        public Branch? Branch { set; get; }
        [ForeignKey("id_section")]
        public Section? Section { set; get; }
    }
}
