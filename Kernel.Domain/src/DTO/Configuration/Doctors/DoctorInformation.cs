/*
 * Wraps a list of doctor rows, each tying a doctor and a specialty to a work order with a cost and
 * order counts.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Doctors
{
    public class DoctorInformation
    {
        public List<DoctorListInformation> DoctorListInformation { get; set; }
    }

    public class DoctorListInformation
    {

        public int id_doctor { get; set; }
        public int id_work_order { get; set; }
        public int id_work_order_doctor { get; set; }
        public string name_doctor { get; set; }
        public string specialty { get; set; }
        /// <summary>
        /// costo is a double, unlike the decimal prices used elsewhere in these models.
        /// </summary>
        public double costo { get; set; }
        public int totalOrder { get; set; }
        public int total_w { get; set; }
    }
}
