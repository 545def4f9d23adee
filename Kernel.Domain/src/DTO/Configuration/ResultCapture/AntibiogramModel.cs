/*
 * An antibiogram capture for one work order exam and bacterium, with its antibiotic results.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class AntibiogramModel
    {
        /// <summary>
        /// This is a nullable BigInteger, so a record may be sent without id_temp.
        /// </summary>
        public BigInteger? id_temp { get; set; }
        public int id_mic_bacterium { get; set; }
        public int id_mic_antibiogram { get; set; }
        public int id_work_order_exam { get; set; }
        public List<AntibioticsModel> antibiotics { get; set; }
    }
}
