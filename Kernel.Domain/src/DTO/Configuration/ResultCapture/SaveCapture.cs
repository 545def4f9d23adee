/*
 * Save request for one work order that carries analyte values and bacterium results in two lists.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class SaveCapture
    {
        public int id_work_order { get; set; }
        public List<ItemAnalyteCapture> analytes_capture { get; set; }
        public List<ItemBacteriumCapture> bacteriums_capture { get; set; }
    }
}
