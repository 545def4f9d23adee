/*
 * Input for creating a doctor: name, license and contact data, with an optional specialty given by
 * id or by name.
 */
using Kernel.Entities.Configuration;

namespace Kernel.Domain.DTO.Configuration.Doctors
{
    public class CreateViewModel
    {
        /// <summary>
        /// Nullable, so a doctor can be created without a specialty id.
        /// </summary>
        public int? id_specialty { get; set; }
        public string name { get; set; }
        public string professional_license { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string? name_specialty { get; set; }
        public bool? isCommercialPartner { get; set; }
    }
}
