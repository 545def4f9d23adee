/*
 * A role with its views arranged by group through GroupViewsViewModel lists.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Security.Roles
{
    public class RoleViewModel
    {
        public int id_role { get; set; }
        public string name { get; set; }
        public List<GroupViewsViewModel> group_views { get; set; }
    }
}
