/*
 * Flattens a doctor into id, name, license, contact fields and specialty text, without the link or
 * specialty ids that ListDoctors carries.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListDoctorsWorkOrder
    {
        public int id_doctor { get; set; }
        public string name { get; set; }
        public string professional_license { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string specialty { get; set; }
    }
}
