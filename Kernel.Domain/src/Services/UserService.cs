/*
 * Keeps the users of the system and signs them in, answering each login with a signed JWT. Create,
 * Update and Delete go through Save or SoftDelete, and so do their API twins, which find users by
 * id_dalvetix_users. Every query on users starts from ActiveUsers, so soft-deleted users are never
 * matched. Every login path ends in Token: password, app view, card, one-time code and refresh.
 * Password logins pass through SignIn, which checks the stored hash or falls back to ConectHtds.
 * View logins then need CheckView to find the view among the user's active roles.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Security.Roles;
using Kernel.Domain.DTO.Security.Users;
using LoginResultModel = Kernel.Domain.DTO.Configuration.Companies.LoginResultModel;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// User accounts and their sign-in. Passwords are kept as a salted PBKDF2 hash; employees without a
    /// local password sign in through the outside employee service (HTDS:SignInUrl, matched by id_external).
    /// A login answers a JWT signed with Jwt:Key for the audience Jwt:Issuer, whose "Identifier" claim
    /// (AccessService) and NameIdentifier claim (LogService) carry id_user.
    /// </summary>
    public class UserService : IUserService
    {
        // The view a user's roles must hold for each of the apps' logins.
        public const string ViewSampling = "sampling";
        public const string ViewTracking = "tracking";
        public const string ViewSendSample = "send_sample";

        /// <summary>
        /// Lifetime of every token Token issues. With the 10-second ClockSkew of Validation,
        /// Refresh refuses a token about 8 hours and 10 seconds after it was made.
        /// </summary>
        private const int TokenHours = 8;
        /// <summary>
        /// PBKDF2 rounds used by Hash. The count is not stored with the hash, so changing it makes
        /// every stored hash stop matching.
        /// </summary>
        private const int HashIterations = 100000;

        /// <summary>
        /// One HttpClient shared by all instances, so each ConectHtds call reuses it instead of
        /// making its own.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;
        private readonly IAuthenticationService _authentication;

        public UserService(DbContextKernel context, IConfiguration config, IAuthenticationService authentication)
        {
            _context = context;
            _config = config;
            _authentication = authentication;
        }

        public async Task Create(CreateViewModel model)
        {
            // A new User has id_user 0, which is how Save knows to add it rather than update it.
            var user = new User();
            await Save(user, model.username, model.password, model.name, model.paternal_surname, model.maternal_surname,
                model.id_external, model.id_dalvetix_users, model.personalized_rate);
        }

        public async Task CreateAPI(CreateViewModel model)
        {
            // Users of the partner API are known by id_dalvetix_users, which must be given and not yet taken.
            if (model.id_dalvetix_users == null)
                throw new KernelConflictException("id_dalvetix_users es requerido");
            // The check only looks at active users, so the id_dalvetix_users of a soft-deleted
            // user can be taken again.
            if (await ActiveUsers().AnyAsync(u => u.id_dalvetix_users == model.id_dalvetix_users))
                throw new KernelConflictException("El usuario ya existe");
            await Create(model);
        }

        public async Task Update(UpdateViewModel model)
        {
            var user = await ActiveUsers().FirstOrDefaultAsync(u => u.id_user == model.id_user);
            if (user == null)
                throw new KernelNotFoundException();
            await Save(user, model.username, model.password, model.name, model.paternal_surname, model.maternal_surname,
                model.id_external, model.id_dalvetix_users, model.personalized_rate);
        }

        public async Task UpdateAPI(UpdateViewModel model)
        {
            // The user is found by id_dalvetix_users, not by id_user; model.id_user plays no part
            // in the lookup here.
            var user = await ActiveUsers().FirstOrDefaultAsync(u => u.id_dalvetix_users == model.id_dalvetix_users);
            if (user == null)
                throw new KernelNotFoundException();
            await Save(user, model.username, model.password, model.name, model.paternal_surname, model.maternal_surname,
                model.id_external, model.id_dalvetix_users, model.personalized_rate);
        }

        public async Task Delete(int id_user)
        {
            // SoftDelete throws KernelNotFoundException when the lookup yields null, so an unknown
            // or already deleted id fails.
            await SoftDelete(await ActiveUsers().FirstOrDefaultAsync(u => u.id_user == id_user));
        }

        public async Task DeleteAPI(int id_dalvetix_users)
        {
            await SoftDelete(await ActiveUsers().FirstOrDefaultAsync(u => u.id_dalvetix_users == id_dalvetix_users));
        }

        public async Task<List<UserViewModel>> List()
        {
            return await ToViewModels(ActiveUsers());
        }

        public async Task<List<UserViewModel>> ListAPI()
        {
            // Only users linked to the partner API, that is with an id_dalvetix_users, are listed.
            return await ToViewModels(ActiveUsers().Where(u => u.id_dalvetix_users != null));
        }

        /// <summary>Users whose username, name or surnames hold the text, ignoring case.</summary>
        public async Task<List<SearchUserViewModel>> SearchUser(string query)
        {
            // Null becomes the empty string. Text and columns are both upper-cased so the match
            // ignores case, e.g. "ana" finds the username "ANA.L".
            var text = (query ?? "").Trim().ToUpper();
            return await ActiveUsers()
                .Where(u => u.username.ToUpper().Contains(text) || u.name.ToUpper().Contains(text)
                    || u.paternal_surname.ToUpper().Contains(text) || u.maternal_surname.ToUpper().Contains(text))
                .OrderBy(u => u.username)
                .Select(u => new SearchUserViewModel
                {
                    id_user = u.id_user,
                    username = u.username,
                    full_name = u.name + " " + u.paternal_surname + " " + u.maternal_surname
                }).ToListAsync();
        }

        /// <summary>
        /// With validation_strict false, SignIn lets ConectHtds create a local user for an employee
        /// the service accepts but who has no user here yet.
        /// </summary>
        public async Task<LoginResultModel> Login(LoginViewModel model, bool validation_strict = true)
        {
            var user = await SignIn(model.username, model.password, validation_strict);
            return Token(user, "Bienvenido");
        }

        public async Task<LoginResultModel> LoginSampling(LoginSamplingViewModel model)
        {
            return await LoginToView(model, ViewSampling);
        }

        public async Task<LoginResultModel> LoginTracking(LoginSamplingViewModel model)
        {
            return await LoginToView(model, ViewTracking);
        }

        public async Task<LoginResultModel> LoginSendSample(LoginSamplingViewModel model)
        {
            return await LoginToView(model, ViewSendSample);
        }

        /// <summary>The card carries the employee number (id_external); its holder needs the tracking view.</summary>
        public async Task<LoginResultModel> LoginTrackingFromCard(LoginFromCardModel model)
        {
            // An empty card fails at once without a query; otherwise the card must equal a user's
            // id_external exactly.
            var user = string.IsNullOrEmpty(model.card) ? null
                : await ActiveUsers().FirstOrDefaultAsync(u => u.id_external == model.card);
            if (user == null)
                throw new KernelAuthenticationException();
            await CheckView(user.id_user, ViewTracking);
            return Token(user, "Bienvenido");
        }

        /// <summary>Signs in with the one-time code AuthenticationService made for the user (used once).</summary>
        public async Task<LoginResultModel> ValidateToken(LoginDFAViewModel model)
        {
            var user = await ActiveUsers().FirstOrDefaultAsync(u => u.username == model.username);
            // An unknown username and a refused code raise the same exception, so the caller can't
            // tell which one failed.
            if (user == null || !_authentication.ValidateToken(model.code, user.id_user))
                throw new KernelAuthenticationException();
            return Token(user, "Bienvenido");
        }

        /// <summary>A new token for the still valid token of the request's Authorization header.</summary>
        public async Task<LoginResultModel> Refresh(HttpRequest Request)
        {
            string header = Request.Headers["Authorization"].FirstOrDefault();
            if (string.IsNullOrEmpty(header))
                throw new KernelAuthenticationException();
            // "Bearer " is seven characters long; a header without that prefix is taken as the
            // bare token.
            var jwt = header.StartsWith("Bearer ") ? header.Substring(7) : header;
            int id_user;
            try
            {
                // Validation checks signature, issuer, audience and lifetime. Any failure here, or
                // a missing or non-numeric NameIdentifier claim, lands in the catch and becomes an
                // authentication error.
                var principal = new JwtSecurityTokenHandler().ValidateToken(jwt, Validation(), out var _);
                id_user = Convert.ToInt32(principal.FindFirst(ClaimTypes.NameIdentifier).Value);
            }
            catch (Exception)
            {
                throw new KernelAuthenticationException();
            }
            // The user must still be active, so a token of a user deleted since it was issued is
            // not renewed.
            var user = await ActiveUsers().FirstOrDefaultAsync(u => u.id_user == id_user);
            if (user == null)
                throw new KernelAuthenticationException();
            return Token(user, "Token renovado");
        }

        /// <summary>The views the user's roles hold, grouped by their group of views.</summary>
        public async Task<List<GroupViewsViewModel>> GetAccess(int id_user)
        {
            // The role ids are loaded into a list first and then used inside the views query.
            var ids_roles = await _context.UserRoles.Where(ur => ur.id_user == id_user && ur.deleted_at == null)
                .Select(ur => ur.id_role).ToListAsync();
            var views = await _context.Views.Include(v => v.GroupView)
                .Where(v => _context.RoleViews.Any(rv => rv.id_view == v.id_view && ids_roles.Contains(rv.id_role) && rv.deleted_at == null))
                .ToListAsync();
            // Grouping happens in memory. Groups are ordered by id_group_view and their views by
            // id_view; the group's name comes from its first view's GroupView.
            return views.GroupBy(v => v.id_group_view).Select(g => new GroupViewsViewModel
            {
                id_group_view = g.Key,
                name = g.First().GroupView.name,
                views = g.OrderBy(v => v.id_view).Select(v => new ViewViewModel
                {
                    id_view = v.id_view,
                    code = v.code,
                    name = v.name,
                    group_view = v.GroupView.name
                }).ToList()
            }).OrderBy(g => g.id_group_view).ToList();
        }

        /// <summary>
        /// The user keeps exactly the roles given: the others are soft-deleted, a role dropped before is revived.
        /// </summary>
        public async Task AssingRoles(AssingRolesUserViewModel model)
        {
            if (!await ActiveUsers().AnyAsync(u => u.id_user == model.id_user))
                throw new KernelNotFoundException();
            // Duplicates are dropped before counting, e.g. [3, 3, 5] becomes [3, 5]. Exactly two
            // active roles must then exist, or the call fails as not found.
            var ids_roles = model.ids_roles.Distinct().ToList();
            if (await _context.Roles.CountAsync(r => ids_roles.Contains(r.id_role) && r.deleted_at == null) != ids_roles.Count)
                throw new KernelNotFoundException();

            // IgnoreQueryFilters loads every link of the user, even rows a global query filter
            // would hide. A link dropped before is therefore revived instead of being added twice.
            var userRoles = await _context.UserRoles.IgnoreQueryFilters().Where(ur => ur.id_user == model.id_user).ToListAsync();
            foreach (var ur in userRoles)
                ur.deleted_at = ids_roles.Contains(ur.id_role) ? null : (ur.deleted_at ?? DateTime.Now);
            foreach (var id_role in ids_roles.Where(id => !userRoles.Any(ur => ur.id_role == id)))
                _context.UserRoles.Add(new UserRole { id_user = model.id_user, id_role = id_role });
            await _context.SaveChangesAsync();
        }

        /// <summary>The user keeps access to exactly the sections given.</summary>
        public async Task AssingSections(AssingSectionsUserViewModel model)
        {
            if (!await ActiveUsers().AnyAsync(u => u.id_user == model.id_user))
                throw new KernelNotFoundException();
            var ids_sections = model.ids_sections.Distinct().ToList();
            // Same distinct-then-count check as AssingRoles, but sections are counted without any
            // deleted_at condition.
            if (await _context.Sections.CountAsync(s => ids_sections.Contains(s.id_section)) != ids_sections.Count)
                throw new KernelNotFoundException();

            var current = await _context.AccessUsers.Where(a => a.id_user == model.id_user).ToListAsync();
            // Unlike role links, section links are removed from the table rather than
            // soft-deleted.
            _context.AccessUsers.RemoveRange(current.Where(a => !ids_sections.Contains(a.id_section)));
            foreach (var id_section in ids_sections.Where(id => !current.Any(a => a.id_section == id)))
                _context.AccessUsers.Add(new AccessUser { id_user = model.id_user, id_section = id_section });
            await _context.SaveChangesAsync();
        }

        public async Task<List<int>> GetIdsSections(int id_user)
        {
            return await _context.AccessUsers.Where(a => a.id_user == id_user).Select(a => a.id_section).ToListAsync();
        }

        /// <summary>
        /// Asks the employee sign-in service for the employee `user` (a local user's id_external) with the
        /// password: null when it refuses, else the employee (BaseRespuesta.user). With validation_strict the
        /// employee must already be a user here; otherwise a user is made for the employee on the way.
        /// </summary>
        public async Task<Tuple<User, UserJWT>> ConectHtds(string user, string password, bool validation_strict)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                return null;
            // The base URL loses a trailing slash before "/login" is added, so "base/" and "base"
            // both yield "base/login". The body is the JSON object {"user": ..., "password": ...}.
            var response = await _http.PostAsync(_config["HTDS:SignInUrl"].TrimEnd('/') + "/login",
                new StringContent(JsonConvert.SerializeObject(new { user, password }), Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
                return null;
            // The employee is the user member of the parsed answer.
            var employee = JsonConvert.DeserializeObject<BaseRespuesta>(await response.Content.ReadAsStringAsync()).user;

            // The local user is matched by an id_external equal to the name that was sent to the
            // service.
            var local = await ActiveUsers().FirstOrDefaultAsync(u => u.id_external == user);
            if (local == null)
            {
                if (validation_strict)
                    return null;
                // The new user takes the employee number as both username and id_external. It has
                // no password hash, so its later logins go to the service again.
                local = new User
                {
                    username = user,
                    id_external = user,
                    name = employee.nombre,
                    paternal_surname = employee.aPaterno,
                    maternal_surname = employee.aMaterno,
                    created_at = DateTime.Now,
                    updated_at = DateTime.Now
                };
                _context.Users.Add(local);
                await _context.SaveChangesAsync();
            }
            return Tuple.Create(local, employee);
        }

        private IQueryable<User> ActiveUsers()
        {
            // The base of every user query in this class: rows whose deleted_at is set are left
            // out.
            return _context.Users.Where(u => u.deleted_at == null);
        }

        private async Task Save(User user, string username, string password, string name, string paternal_surname,
            string maternal_surname, string id_external, int? id_dalvetix_users, bool personalized_rate)
        {
            // The name is trimmed first. The case-insensitive duplicate check skips the user
            // itself, so an update may keep its own name.
            username = username?.Trim();
            if (string.IsNullOrEmpty(username))
                throw new KernelConflictException("El usuario es requerido");
            if (await ActiveUsers().AnyAsync(u => u.username.ToLower() == username.ToLower() && u.id_user != user.id_user))
                throw new KernelConflictException("El usuario ya existe");

            user.username = username;
            user.name = name;
            user.paternal_surname = paternal_surname;
            user.maternal_surname = maternal_surname;
            user.id_external = id_external;
            user.id_dalvetix_users = id_dalvetix_users;
            user.personalized_rate = personalized_rate;
            user.updated_at = DateTime.Now;
            // A password left empty on update keeps the one stored.
            if (!string.IsNullOrEmpty(password))
            {
                // A fresh 16-byte salt is drawn each time a password is set, so two users with the
                // same password store different hashes.
                user.password_salt = RandomNumberGenerator.GetBytes(16);
                user.password_hash = Hash(password, user.password_salt);
            }
            // id_user 0 marks a user not yet in the database: it gets created_at and is added.
            // Otherwise the tracked entity's changes are saved.
            if (user.id_user == 0)
            {
                user.created_at = DateTime.Now;
                _context.Users.Add(user);
            }
            await _context.SaveChangesAsync();
        }

        private async Task SoftDelete(User user)
        {
            if (user == null)
                throw new KernelNotFoundException();
            user.deleted_at = DateTime.Now;
            // The user's active role links are soft-deleted along with the user, all in one
            // SaveChangesAsync.
            var roles = await _context.UserRoles.Where(ur => ur.id_user == user.id_user && ur.deleted_at == null).ToListAsync();
            foreach (var ur in roles)
                ur.deleted_at = DateTime.Now;
            await _context.SaveChangesAsync();
        }

        private static async Task<List<UserViewModel>> ToViewModels(IQueryable<User> users)
        {
            // Rows come back ordered by id_user and projected in the query itself.
            return await users.OrderBy(u => u.id_user).Select(u => new UserViewModel
            {
                id_user = u.id_user,
                username = u.username,
                name = u.name,
                paternal_surname = u.paternal_surname,
                maternal_surname = u.maternal_surname,
                id_external = u.id_external,
                id_dalvetix_users = u.id_dalvetix_users,
                personalized_rate = u.personalized_rate
            }).ToListAsync();
        }

        /// <summary>
        /// The user of the username and password: the local password when one is stored, else the employee
        /// sign-in service for the employee id_external (or the username when no user has it yet).
        /// </summary>
        private async Task<User> SignIn(string username, string password, bool validation_strict)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                throw new KernelAuthenticationException();
            // The username is matched after trimming and ignoring case.
            var user = await ActiveUsers().FirstOrDefaultAsync(u => u.username.ToLower() == username.Trim().ToLower());
            // A stored hash decides alone: a wrong password fails here and the outside service is
            // not tried.
            if (user != null && user.password_hash != null)
            {
                // FixedTimeEquals compares all bytes, taking time independent of where the first
                // difference lies.
                if (!CryptographicOperations.FixedTimeEquals(Hash(password, user.password_salt), user.password_hash))
                    throw new KernelAuthenticationException();
                return user;
            }
            // Without a local hash, the service is asked with the user's id_external. It gets the
            // trimmed username when there is no local user or its id_external is null. E.g. user
            // "jlopez" with id_external "1234" is sent as "1234".
            var employee = await ConectHtds(user?.id_external ?? username.Trim(), password, validation_strict);
            if (employee == null)
                throw new KernelAuthenticationException();
            // Item1 is the local user, either found or just created by ConectHtds.
            return employee.Item1;
        }

        private async Task<LoginResultModel> LoginToView(LoginSamplingViewModel model, string view)
        {
            // View logins always use strict validation, so only employees who already have a user
            // here pass.
            var user = await SignIn(model.username, model.password, true);
            await CheckView(user.id_user, view);
            return Token(user, "Bienvenido");
        }

        private async Task CheckView(int id_user, string view)
        {
            // Left as an unexecuted query, so the role ids become a subquery of the RoleViews
            // check and take one round trip.
            var ids_roles = _context.UserRoles.Where(ur => ur.id_user == id_user && ur.deleted_at == null).Select(ur => ur.id_role);
            if (!await _context.RoleViews.AnyAsync(rv => ids_roles.Contains(rv.id_role) && rv.deleted_at == null && rv.view.code == view))
                throw new KernelForbiddenException("El usuario no tiene acceso");
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            // PBKDF2 with SHA-256, 100000 rounds and a 32-byte result. The same password and salt
            // always give the same bytes, which is what SignIn compares.
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, HashIterations, HashAlgorithmName.SHA256, 32);
        }

        private SymmetricSecurityKey Key()
        {
            // Signing in Token and validation in Refresh both build the key from Jwt:Key this same
            // way, so they agree.
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["Jwt:Key"]));
        }

        private TokenValidationParameters Validation()
        {
            // Issuer and audience are both checked against Jwt:Issuer, matching how Token writes
            // them.
            return new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidIssuer = _config["Jwt:Issuer"],
                ValidAudience = _config["Jwt:Issuer"],
                ClockSkew = TimeSpan.FromSeconds(10),
                IssuerSigningKey = Key()
            };
        }

        private LoginResultModel Token(User user, string msg)
        {
            // Refresh reads NameIdentifier back; Identifier carries the same id.
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.id_user.ToString()),
                new Claim("Identifier", user.id_user.ToString()),
                new Claim(ClaimTypes.Name, user.username)
            };
            // Issuer and audience are the same config value, and the expiry is set in UTC, 8 hours
            // ahead.
            var token = new JwtSecurityToken(_config["Jwt:Issuer"], _config["Jwt:Issuer"], claims,
                expires: DateTime.UtcNow.AddHours(TokenHours),
                signingCredentials: new SigningCredentials(Key(), SecurityAlgorithms.HmacSha256));
            return new LoginResultModel
            {
                msg = msg,
                token = new JwtSecurityTokenHandler().WriteToken(token),
                username = user.username
            };
        }
    }
}
