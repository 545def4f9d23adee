/*
 * Links a user to a section by id; the matching user row loads through the User navigation on
 * id_user.
 */
using Kernel.Entities.Security;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AccessUser
    {
        public int id_section { get; set; }
        public int id_user { get; set; }

        [ForeignKey("id_user")] public User? User { get; set; }
    }
}
