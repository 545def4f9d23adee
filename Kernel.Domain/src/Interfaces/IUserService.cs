/*
 * Declares user management and authentication: create, update, delete and list, several login
 * entry points that return LoginResultModel, token validation and refresh, role and section
 * assignment, and access lookups.
 */
using Kernel.Domain.DTO.Security.Roles;
using Kernel.Domain.DTO.Security.Users;
using LoginResultModel = Kernel.Domain.DTO.Configuration.Companies.LoginResultModel;
using Kernel.Domain.Services;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IUserService
    {
        Task Create(CreateViewModel model);
        /// <summary>
        /// validation_strict defaults to true. ConectHtds takes the same flag, but there it has no
        /// default.
        /// </summary>
        Task<LoginResultModel> Login(LoginViewModel model, bool validation_strict = true);
        Task<LoginResultModel> LoginSampling(LoginSamplingViewModel model);
        Task<LoginResultModel> LoginTracking(LoginSamplingViewModel model);
        Task<LoginResultModel> LoginTrackingFromCard(LoginFromCardModel model);
        /// <summary>
        /// ValidateToken returns the same LoginResultModel as the login calls, but takes a
        /// LoginDFAViewModel.
        /// </summary>
        Task<LoginResultModel> ValidateToken(LoginDFAViewModel model);
        /// <summary>
        /// Refresh takes the raw ASP.NET Core HttpRequest rather than a DTO, which is why
        /// Microsoft.AspNetCore.Http is imported.
        /// </summary>
        Task<LoginResultModel> Refresh(HttpRequest Request);
        Task<List<UserViewModel>> List();
        Task Update(UpdateViewModel model);
        Task Delete(int id_user);
        Task<List<SearchUserViewModel>> SearchUser(string query);
        /// <summary>
        /// The API variants sit apart from Create, Update, Delete and List and are keyed by
        /// id_dalvetix_users, not id_user.
        /// </summary>
        Task CreateAPI(CreateViewModel model);
        Task UpdateAPI(UpdateViewModel model);
        Task DeleteAPI(int id_dalvetix_users);
        Task<List<UserViewModel>> ListAPI();
        Task<List<GroupViewsViewModel>> GetAccess(int id_user);
        Task AssingRoles(AssingRolesUserViewModel model);
        Task AssingSections(AssingSectionsUserViewModel model);
        Task<List<int>> GetIdsSections(int id_user);

        /// <summary>
        /// Returns a tuple of the User entity and a UserJWT from a plain user name and password,
        /// unlike the login methods, which take view models.
        /// </summary>
        Task<System.Tuple<User, UserJWT>> ConectHtds(string user,string password,bool validation_strict);
        Task<LoginResultModel> LoginSendSample(LoginSamplingViewModel model);
    }
}
