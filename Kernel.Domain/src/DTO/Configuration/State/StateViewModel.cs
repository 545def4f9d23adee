/*
 * Carries a state's id_state and name; name fails validation when null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.State
{
    public class StateViewModel
    {
        [Required]
        public int id_state { get; set; }
        [Required]
        public string name { get; set; }
    }
}
