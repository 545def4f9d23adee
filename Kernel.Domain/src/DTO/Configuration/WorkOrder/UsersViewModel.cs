/*
 * A user id marked required, with an optional name.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class UsersViewModel
    {
        [Required]
        public int id_user { get; set; }

        public string? name { get; set; }

    }
}
