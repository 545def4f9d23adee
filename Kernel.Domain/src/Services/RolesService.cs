/*
 * Maintains roles and the views each role grants through the RoleViews link table, and lists the
 * available views. Role names are trimmed and upper-cased before any check or write, and every
 * requested view id must exist. Roles, their view links and user-role links are marked with
 * deleted_at rather than removed, and UpdateRole revives earlier links instead of adding new ones.
 * A lookup by id throws KernelNotFoundException when nothing matches, and a name clash throws
 * KernelConflictException.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Security.Roles;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class RolesService:IRolesService
    {
        private DbContextKernel _context;
        public RolesService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<RoleViewModel>> ListRoles() {
            // The Include/ThenInclude chain loads each link's view and the view's group in one
            // query. The grouping below reads view.id_group_view and view.GroupView.name, so it
            // needs them loaded.
            var roles = await _context.Roles
            .Include(r => r.roleViews)
                .ThenInclude(rv => rv.view)
                .ThenInclude(v => v.GroupView)
                .ToListAsync();

            var result = new List<RoleViewModel>();

            foreach (var role in roles)
            {
                // Groups the role's views by group id. The group name is taken from the first view
                // in each group, since every view in that group points to the same group.
                var groupedViews = role.roleViews
                    .GroupBy(x => x.view.id_group_view)
                    .Select(x => new GroupViewsViewModel
                    {
                        id_group_view = x.Key,
                        name = x.Select(z => z.view.GroupView.name).FirstOrDefault(),
                        views = x.Select(z => new ViewViewModel
                        {
                            id_view = z.id_view,
                            name = z.view.name
                        }).ToList()
                    }).ToList();

                result.Add(new RoleViewModel
                {
                    id_role = role.id_role,
                    name = role.name,
                    group_views = groupedViews
                });
            }

            return result;
        }

        public async Task CreateRole(CreateUpdateRolViewModel model)
        {
            // Counts how many of the requested ids exist as views; an unknown id makes the count
            // smaller. Repeated ids do as well: [3, 3] with view 3 present counts 1 against 2 and
            // throws KernelNotFoundException.
            if (await _context.Views.Where(v => model.ids_views.Contains(v.id_view)).CountAsync() != model.ids_views.Count)
            {
                throw new KernelNotFoundException();
            }
            var roleName = model.name.Trim().ToUpper();
            if (await _context.Roles.Where(r => r.name == roleName).AnyAsync()){
                throw new KernelConflictException();
            }
            // The role is saved first so the database assigns id_role, which the link rows below
            // need.
            var role = new Role{name = model.name.Trim().ToUpper()};
            _context.Roles.Add(role);
            await _context.SaveChangesAsync();
            foreach (var id_view in model.ids_views)
            {
                _context.RoleViews.Add(
                    new RoleView
                    {
                        id_role = role.id_role,
                        id_view = id_view
                    }
                );
            }
            await _context.SaveChangesAsync();
        }

        public async Task UpdateRole(CreateUpdateRolViewModel model, int id_role)
        {
            if (await _context.Views.Where(v => model.ids_views.Contains(v.id_view)).CountAsync() != model.ids_views.Count)
            {
                throw new KernelNotFoundException();
            }
            var roleName = model.name.Trim().ToUpper();
            // The role's own id is excluded, so keeping its current name is not a conflict.
            if (await _context.Roles.Where(r => r.name == roleName && r.id_role != id_role).AnyAsync())
            {
                throw new KernelConflictException();
            }
            var role = await _context.Roles.Where(r => r.id_role == id_role).FirstOrDefaultAsync();
            if (role == null)
            {
                throw new KernelNotFoundException();
            }
            role.name = roleName;
            await _context.SaveChangesAsync();

            // Every active link is marked deleted first; the loop below then restores or adds only
            // the requested ones. Example: with active views 1 and 2 and a request for [2, 3],
            // both links are marked, 2 is restored, 3 is added and 1 stays deleted.
            var roleViews = await _context.RoleViews.Where(rv => rv.id_role == role.id_role && rv.deleted_at == null).ToListAsync();
            foreach (var rv in roleViews)
            {
                rv.deleted_at = DateTime.Now;
            }
            await _context.SaveChangesAsync();

            foreach (var id_view in model.ids_views)
            {
                // IgnoreQueryFilters bypasses the context's global query filters, so a link that
                // was marked deleted is still found, including one marked just above. That link is
                // revived rather than a second row being added for the same role and view.
                var x = await _context.RoleViews.IgnoreQueryFilters().Where(rv => rv.id_role == role.id_role && rv.id_view == id_view).FirstOrDefaultAsync();
                if (x == null)
                {
                    _context.RoleViews.Add(
                        new RoleView
                        {
                            id_role = role.id_role,
                            id_view = id_view
                        }
                    );
                }
                else
                {
                    x.deleted_at = null;
                }
            }

            await _context.SaveChangesAsync();
        }


        public async Task DeleteRole(int id_role)
        {
            // Links and user assignments are marked before the role is looked up. If the role is
            // missing, the exception is thrown before SaveChangesAsync, so this call saves none of
            // these marks.
            var roleViews = await _context.RoleViews.Where(rv => rv.id_role == id_role && rv.deleted_at == null).ToListAsync();
            foreach(var rv in roleViews)
            {
                rv.deleted_at = DateTime.Now;
            }
            var roles = await _context.UserRoles.Where(ur => ur.id_role == id_role).ToListAsync();
            foreach (var rv in roles)
            {
                rv.deleted_at = DateTime.Now;
            }
            var role = await _context.Roles.Where(r => r.id_role == id_role).FirstOrDefaultAsync();
            if (role == null)
            {
                throw new KernelNotFoundException();
            }
            role.deleted_at = DateTime.Now;
            await _context.SaveChangesAsync();
        }

        public async Task<List<ViewViewModel>> ListViews() {
            // Sorted by group id and then view id, so the views of one group come out together.
            return await _context.Views.OrderBy(v => v.id_group_view).ThenBy(x => x.id_view).Select(
                v => new ViewViewModel
                {
                    id_view = v.id_view,
                    code = v.code,
                    name = v.name,
                    group_view = v.GroupView.name
                }
            ).ToListAsync();
        }
    }
}
