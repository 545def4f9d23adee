/*
 * Declares role listing, creation, update (the same model plus the role id) and deletion, and the
 * listing of views.
 */
using Kernel.Domain.DTO.Security.Roles;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IRolesService
    {
        Task<List<RoleViewModel>> ListRoles();
        Task CreateRole(CreateUpdateRolViewModel model);
        Task UpdateRole(CreateUpdateRolViewModel model, int id_role);
        Task DeleteRole(int id_role);
        Task<List<ViewViewModel>> ListViews();
    }
}
