/*
 * A machine model as a value and name pair, with a list of branch strings.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class MachineModelViewModel
    {
        public int value { get; set; }
        public string name { get; set; }
        public List<string> Branchs { get; set; }
    }
}
