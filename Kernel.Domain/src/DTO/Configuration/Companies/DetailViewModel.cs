/*
 * Company reference by id and name; [Required] on the int id never rejects 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class DetailViewModel
    {
        [Required]
        public int id_company { get; set; }
        [Required]
        public string name_company { get; set; }
    }
}
