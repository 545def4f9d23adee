/*
 * Machine payloads for the external API, sent as batches. Create and update each wrap a list of
 * per-machine entries that tie a machine to its model, branch and section. A separate shape
 * changes only the status of one machine.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Apis.Machine
{
    public class ListArrayMachines
    {
        public int id_dalvetix_machine { get; set; }
        public int id_dalvetix_machine_model { get; set; }
        public int id_dalvetix_branch { get; set; }
        public int id_dalvetix_section { get; set; }
        public string? serial_number { get; set; }
        public int bandera { get; set; }
    }

    public class ListArrayMachinesUpdate
    {
        [Required]
        public int id_dalvetix_machine { get; set; }
        [Required]
        public int id_dalvetix_machine_model { get; set; }
        [Required]
        public int id_dalvetix_branch { get; set; }
        [Required]
        public int id_dalvetix_section { get; set; }
        /// <summary>
        /// Required on a nullable string still rejects null or empty serial numbers during model
        /// validation. The create entry has no such check.
        /// </summary>
        [Required]
        public string? serial_number { get; set; }
        public string status_machine { get; set; }
    }

    public class MachineCreateViewApi
    {
        public List<ListArrayMachines> branch_machine { get; set; }
    }

    public class UpdateStatusMachineView
    {
        public int id_dalvetix_machine { get; set; }
        public string status_machine { get; set; }
    }

    public class UpdateViewModelAPI
    {
        public List<ListArrayMachinesUpdate> branch_machine { get; set; }
    }
}
