/*
 * Input for updating the doctor given by id_doctor. Unlike in the create model, id_specialty is a
 * non-nullable int here, so an absent specialty arrives as 0.
 */
using Kernel.Entities.Configuration;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Doctors
{
    public class UpdateViewModel
    {
        public int id_doctor { get; set; }
        public int id_specialty { get; set; }
        public string name { get; set; }
        public string professional_license { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public bool? isCommercialPartner { get; set; }
    }
}
