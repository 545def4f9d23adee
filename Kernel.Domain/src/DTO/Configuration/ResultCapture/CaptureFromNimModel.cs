/*
 * Request to load capture data for a work order by nim and branch, with a list of section ids and
 * comments.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class CaptureFromNimModel
    {
        public string nim { get; set; }
        public string comments { get; set; }
        public int id_branch { get; set; }
        public List<int> sections_array { get; set; }
        public int id_work_order { get; set; }
    }
}
