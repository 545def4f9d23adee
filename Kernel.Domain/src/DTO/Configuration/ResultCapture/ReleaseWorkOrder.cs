/*
 * Work order to release, given by id and nim, with a list of section ids.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ReleaseWorkOrder
    {
        public List<int> sections { get; set; }
        public string nim { get; set; }
        public int id_work_order { get; set; }
    }
}
