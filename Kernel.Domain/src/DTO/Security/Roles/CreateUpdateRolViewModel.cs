/*
 * A role name plus the ids of its views.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Security.Roles
{
    public class CreateUpdateRolViewModel
    {
        public string name { get; set; }
        public List<int> ids_views { get; set; }
    }
}
