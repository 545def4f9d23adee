/*
 * Describes a doctor linked to a work order, as used by CreateViewModel.listDoctors: link id,
 * doctor and specialty ids, name and specialty, contact fields, license and an isCommercialPartner
 * flag.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListDoctors
    {
        public int id_work_order_doctor { get; set; }
        public int id_doctor { get; set; }
        public int id_specialty { get; set; }
        public string name_doctor { get; set; }
        public string specialty { get; set; }
        public string email { get; set; }
        public string professional_license { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public bool isCommercialPartner { get; set; }
    }
}
