/*
 * Starts a new sampling for a nim and a user, and only those two are Required, where the check on
 * the int id_user passes for any value, including 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class SamplingNewViewModel
    {
        [Required]
        public int id_user { get; set; }
        [Required]
        public string nim { get; set; }
        public string name {  get; set; }
        public string surnames {  get; set; }
        public string comments {  get; set;}
        public DateTime init { get; set; }
    }
}
