/*
 * A group of views, with its id and name, nested in RoleViewModel.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Security.Roles
{
    public class GroupViewsViewModel
    {
        public int id_group_view { get; set; }
        public string name { get; set; }
        public List<ViewViewModel> views { get; set; }
    }
}
