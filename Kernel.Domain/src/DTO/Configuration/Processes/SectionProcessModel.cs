/*
 * Sends a section id with list_processes and list_processes_delete, both null until assigned.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Processes
{
    public class SectionProcessModel
    {
        public int id_section { get; set; }
        public List<ProcessModel> list_processes { get; set; }
        public List<ProcessModel> list_processes_delete { get; set; }
    }
}
