/*
 * Rack state: its identity and code, the slot count and availability, the current and next process
 * with their positions, and a list of nims strings.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Racks
{
    public class RackViewModel
    {
        public int id_rack { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public int slots { get; set; }
        public bool available { get; set; }
        public int actual_id_process { get; set; }
        public int actual_position_process { get; set; }
        public int next_id_process { get; set; }
        public int next_position_process { get; set; }

        public List<string> nims { get; set; }
    }
}
