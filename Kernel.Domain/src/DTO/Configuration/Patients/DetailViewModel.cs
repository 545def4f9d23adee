/*
 * Pairs a patient id with a display name. Required always passes on the int, so only the name is
 * actually checked.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Patients
{
    public class DetailViewModel
    {
        [Required]
        public int id_patient { get; set; }
        [Required]
        public string name_patient { get; set; }
    }
}
