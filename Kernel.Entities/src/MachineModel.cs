/*
 * Maps a machine model with brand and model text, an optional id_brand and the id_dalvetix values.
 * It lists its machines through Machines, which pairs with Machine.MachineModel over
 * id_machine_model.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class MachineModel : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_machine_model { get; set; }
        public int id_dalvetix_machine_model { get; set; }
        public int id_dalvetix_brand { get; set; }
        public int? id_brand { get; set; }
        [Required]
        public string brand { get; set; }
        [Required]
        public string model { get; set; }
        /// <summary>
        /// id_external starts at 0 on new objects unless set.
        /// </summary>
        public int id_external { get; set; } = 0;
        public bool status { get; set; }
        public DateTime created_at { set; get; }
        public DateTime updated_at { set; get; }
        public DateTime? deleted_at { set; get; }
        virtual public IList<Machine>? Machines { get; set; }
    }
}
