/*
 * Integration tests for users, API users, logins and their JWTs, one-time codes, roles and views,
 * the access gate over HTTP, and request logs. MakeUser creates a user with the shared Password
 * and, if view codes are given, a role holding those views; MakeViews creates the views. Context
 * builds an HttpContext with an optional bearer header, which feeds Refresh and the log writer.
 * Each test works under its own usernames because xUnit shares the fixture and its database across
 * the class. The gate test also spins up a second host in learning mode whose recorded resources
 * land in the same database.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Kernel.Domain.DTO.Security.Logs;
using Kernel.Domain.DTO.Security.Roles;
using Kernel.Domain.DTO.Security.Users;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Kernel.Domain.Utilities;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Xunit;

namespace Kernel.Tests;

/// <summary>Users, roles, access, one-time codes, logs.</summary>
public class SecurityTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// Every seeded user gets this password; the tests check that it never shows in the stored
    /// hash, the salt or the logged payloads.
    /// </summary>
    private const string Password = "secret-1";
    private readonly KernelFactory factory;

    public SecurityTests(KernelFactory factory) => this.factory = factory;

    [Fact]
    public async Task Users_AreKeptListedSearchedAndDeleted()
    {
        var id = await MakeUser("ana");
        var row = await factory.Data(db => db.Users.SingleAsync(u => u.id_user == id));
        Assert.NotNull(row.password_hash);
        // Hash and salt are bytes; decoding them as UTF-8 shows that the plain password is not
        // stored inside them.
        Assert.DoesNotContain(Password, Encoding.UTF8.GetString(row.password_hash) + Encoding.UTF8.GetString(row.password_salt));
        // A repeated username is refused whatever its case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IUserService>(s => s.Create(new CreateViewModel { username = "ANA", password = "x" })));

        // An update without password keeps the stored one.
        await factory.Call<IUserService>(s => s.Update(new UpdateViewModel { id_user = id, username = "ana", name = "ANA MARIA", paternal_surname = "PEREZ" }));
        // The old password still signs the user in after the update.
        Assert.NotNull((await Login(s => s.Login(new LoginViewModel { username = "ana", password = Password }))).token);
        var found = await factory.Call<IUserService, List<SearchUserViewModel>>(s => s.SearchUser("maria"));
        // Search matches part of the name regardless of case; the full name joins name and
        // surnames with spaces, leaving a trailing space when there is no maternal surname.
        Assert.Equal("ANA MARIA PEREZ ", Assert.Single(found).full_name);

        // API users are keyed by id_dalvetix_users (77 here), and UpdateAPI and DeleteAPI address
        // them by that number.
        await factory.Call<IUserService>(s => s.CreateAPI(new CreateViewModel { username = "partner", password = "p-1", id_dalvetix_users = 77 }));
        await factory.Call<IUserService>(s => s.UpdateAPI(new UpdateViewModel { id_dalvetix_users = 77, username = "partner2" }));
        // Only this one API user exists, so the list holds it alone after the rename.
        Assert.Equal("partner2", Assert.Single(await factory.Call<IUserService, List<UserViewModel>>(s => s.ListAPI())).username);
        await factory.Call<IUserService>(s => s.DeleteAPI(77));
        await factory.Call<IUserService>(s => s.Delete(id));
        var names = (await factory.Call<IUserService, List<UserViewModel>>(s => s.List())).Select(u => u.username).ToList();
        Assert.DoesNotContain("ana", names);
        Assert.DoesNotContain("partner2", names);
        // Deleting an id a second time reports not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IUserService>(s => s.Delete(id)));
    }

    [Fact]
    public async Task Logins_AnswerATokenCarryingTheUser()
    {
        // Luis's role holds the sampling view, which is what LoginSampling accepts.
        var id = await MakeUser("luis", UserService.ViewSampling);
        // The username is matched regardless of case.
        var login = await Login(s => s.Login(new LoginViewModel { username = "LUIS", password = Password }));
        var claims = new JwtSecurityTokenHandler().ReadJwtToken(login.token).Claims.ToList();
        Assert.Equal(id.ToString(), claims.Single(c => c.Type == "Identifier").Value);
        // The user's id is carried in both the custom "Identifier" claim and the standard
        // name-identifier claim.
        Assert.Equal(id.ToString(), claims.Single(c => c.Type == ClaimTypes.NameIdentifier).Value);

        Assert.NotNull((await Login(s => s.LoginSampling(new LoginSamplingViewModel { username = "luis", password = Password }))).token);
        // Without the tracking and send-sample views these logins are forbidden, which is a
        // different exception from a failed authentication.
        await Assert.ThrowsAsync<KernelForbiddenException>(() => Login(s => s.LoginTracking(new LoginSamplingViewModel { username = "luis", password = Password })));
        await Assert.ThrowsAsync<KernelForbiddenException>(() => Login(s => s.LoginSendSample(new LoginSamplingViewModel { username = "luis", password = Password })));
        await MakeUser("sara", UserService.ViewSendSample);
        Assert.NotNull((await Login(s => s.LoginSendSample(new LoginSamplingViewModel { username = "sara", password = Password }))).token);

        // Stores a card number directly on the user; the card login below still needs the tracking
        // view.
        await factory.Data(async db => { (await db.Users.SingleAsync(u => u.id_user == id)).id_external = "C-77"; return await db.SaveChangesAsync(); });
        await Assert.ThrowsAsync<KernelForbiddenException>(() => Login(s => s.LoginTrackingFromCard(new LoginFromCardModel { card = "C-77" })));

        // One-time code: the code AuthenticationService made signs the user in once.
        var code = await factory.Call<IAuthenticationService, string>(s => Task.FromResult(s.Create(id)));
        Assert.NotNull((await Login(s => s.ValidateToken(new LoginDFAViewModel { username = "luis", code = code }))).token);
        // A code already used is refused.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.ValidateToken(new LoginDFAViewModel { username = "luis", code = code })));

        // Refresh reads the bearer token from the request's Authorization header.
        var refreshed = await Login(s => s.Refresh(Request(login.token)));
        Assert.Equal("luis", refreshed.username);
    }

    [Fact]
    public async Task Logins_RefuseWrongPasswordsAndForgedOrExpiredTokens()
    {
        var id = await MakeUser("eva");
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.Login(new LoginViewModel { username = "eva", password = "wrong" })));
        // An unknown user fails the same way as a wrong password.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.Login(new LoginViewModel { username = "nobody", password = Password })));

        var config = factory.Services.GetRequiredService<IConfiguration>();
        // Builds an HS256 token whose issuer and audience are both the configured issuer, valid
        // from one hour before its expiry until that expiry.
        string Token(string key, DateTime expires) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            config["Jwt:Issuer"], config["Jwt:Issuer"], new[] { new Claim(ClaimTypes.NameIdentifier, id.ToString()) }, expires.AddHours(-1), expires,
            new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)));
        // Signed with the configured key and still valid, the token is accepted.
        Assert.NotNull((await Login(s => s.Refresh(Request(Token(config["Jwt:Key"], DateTime.UtcNow.AddHours(1)))))).token);
        // The same claims signed with a different key fail signature checking.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.Refresh(Request(Token("another-key-of-the-same-length-0123456789", DateTime.UtcNow.AddHours(1))))));
        // Signed correctly but expired five minutes ago, the token is refused.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.Refresh(Request(Token(config["Jwt:Key"], DateTime.UtcNow.AddMinutes(-5))))));
    }

    [Fact]
    public async Task Employees_SignInThroughTheEmployeeService()
    {
        // stubs/servers/signin_server.py holds employee 1001 with the password htds-1001.
        Assert.Null(await factory.Call<IUserService, Tuple<User, UserJWT>>(s => s.ConectHtds("1001", "htds-1001", true)));
        Assert.Null(await factory.Call<IUserService, Tuple<User, UserJWT>>(s => s.ConectHtds("1001", "wrong", false)));
        // With false, a local user is created from the employee data.
        var made = await factory.Call<IUserService, Tuple<User, UserJWT>>(s => s.ConectHtds("1001", "htds-1001", false));
        Assert.Equal(("ANA", "1001"), (made.Item1.name, made.Item2.idEmpleado));
        // Signing in again returns the same local user rather than creating another.
        Assert.Equal(made.Item1.id_user, (await factory.Call<IUserService, Tuple<User, UserJWT>>(s => s.ConectHtds("1001", "htds-1001", true))).Item1.id_user);

        Assert.NotNull((await Login(s => s.Login(new LoginViewModel { username = "1001", password = "htds-1001" }))).token);
        // The employee signs in with the employee service's password, not the local seed password.
        await Assert.ThrowsAsync<KernelAuthenticationException>(() => Login(s => s.Login(new LoginViewModel { username = "1001", password = Password })));
    }

    [Fact]
    public async Task OneTimeCodes_ValidateOnce()
    {
        var id = await MakeUser("code");
        var code = await factory.Call<IAuthenticationService, string>(s => Task.FromResult(s.Create(id)));
        // Codes are six upper-case letters or digits.
        Assert.Matches("^[A-Z0-9]{6}$", code);
        // The ternary makes sure the wrong code differs from the real one.
        Assert.False(await factory.Call<IAuthenticationService, bool>(s => Task.FromResult(s.ValidateToken(code == "AAAAAA" ? "BBBBBB" : "AAAAAA", id))));
        Assert.True(await factory.Call<IAuthenticationService, bool>(s => Task.FromResult(s.ValidateToken(code, id))));
        // A valid code works only once.
        Assert.False(await factory.Call<IAuthenticationService, bool>(s => Task.FromResult(s.ValidateToken(code, id))));
    }

    [Fact]
    public async Task Roles_HoldViewsAndGiveTheirUsersAccess()
    {
        var ids = await MakeViews("orders", "results");
        // The name is trimmed and upper-cased, so " chemist " is stored as "CHEMIST".
        await factory.Call<IRolesService>(s => s.CreateRole(new CreateUpdateRolViewModel { name = " chemist ", ids_views = ids }));
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IRolesService>(s => s.CreateRole(new CreateUpdateRolViewModel { name = "CHEMIST", ids_views = ids })));
        // An unknown view id makes role creation fail with not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IRolesService>(s => s.CreateRole(new CreateUpdateRolViewModel { name = "other", ids_views = new() { -1 } })));
        var role = Assert.Single(await factory.Call<IRolesService, List<RoleViewModel>>(s => s.ListRoles()), r => r.name == "CHEMIST");
        // Both views come from one group, so they are returned under a single group entry.
        Assert.Equal(2, Assert.Single(role.group_views).views.Count);

        var id = await MakeUser("rol");
        await factory.Call<IUserService>(s => s.AssingRoles(new AssingRolesUserViewModel { id_user = id, ids_roles = new() { role.id_role } }));
        // Narrowing the role to its first view changes what its users can reach at once.
        await factory.Call<IRolesService>(s => s.UpdateRole(new CreateUpdateRolViewModel { name = "chemist", ids_views = ids.Take(1).ToList() }, role.id_role));
        Assert.Equal(new[] { "orders" }, (await factory.Call<IUserService, List<GroupViewsViewModel>>(s => s.GetAccess(id))).Single().views.Select(v => v.code));
        Assert.Contains(await factory.Call<IRolesService, List<ViewViewModel>>(s => s.ListViews()), v => v.code == "results");

        await factory.Call<IRolesService>(s => s.DeleteRole(role.id_role));
        // Deleting the role removes all access its user had.
        Assert.Empty(await factory.Call<IUserService, List<GroupViewsViewModel>>(s => s.GetAccess(id)));
        Assert.DoesNotContain(await factory.Call<IRolesService, List<RoleViewModel>>(s => s.ListRoles()), r => r.id_role == role.id_role);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IRolesService>(s => s.DeleteRole(role.id_role)));
        // Assigning a deleted role reports not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IUserService>(s => s.AssingRoles(new AssingRolesUserViewModel { id_user = id, ids_roles = new() { role.id_role } })));

        // The section is inserted directly, since only its id is needed.
        var section = await factory.Data(async db => { var x = new Kernel.Entities.Configuration.Section { name = "QUIMICA", abbreviation = "Q" }; db.Add(x); await db.SaveChangesAsync(); return x.id_section; });
        await factory.Call<IUserService>(s => s.AssingSections(new AssingSectionsUserViewModel { id_user = id, ids_sections = new() { section } }));
        Assert.Equal(new[] { section }, await factory.Call<IUserService, List<int>>(s => s.GetIdsSections(id)));
    }

    [Fact]
    public async Task Gate_LetsThroughOnlyUsersWhoseRoleHoldsTheViewOfThePath()
    {
        // The holder's role holds the view "samples"; the outsider's role holds another view.
        var holder = await MakeUser("gate", "samples");
        await MakeUser("outsider", "other");

        // Learning mode records the resource of the current view. The program has no controllers: the host of this
        // step is given the API description a controller GET /api/samples/{id} would have.
        var api = new OpenApiDocument { Paths = new OpenApiPaths { ["/api/samples/{id}"] = new OpenApiPathItem { Operations = { [OperationType.Get] = new OpenApiOperation() } } } };
        // A separate host with learning and saving turned on and the stub description in place of
        // the generated one; it is disposed at the end of this block.
        await using (var learning = factory.WithWebHostBuilder(b => b.UseSetting("Access:LearningMode", "true").UseSetting("Access:SaveLearning", "true")
            .ConfigureTestServices(s => s.AddSingleton<ISwaggerProvider>(new Api(api)))))
        {
            using var scope = learning.Services.CreateScope();
            // The cast gives access to members that the interface does not expose.
            var access = (AccessService)scope.ServiceProvider.GetRequiredService<IAccessService>();
            // The route parameter {id} becomes a pattern of letters, digits and dots.
            Assert.Equal(@"/api/samples/[A-Za-z0-9\.]+", Assert.Single(access.GetSwaggerList()).url);
            access.SetCurrentView("samples");
            Assert.Equal("samples", access.GetCurrentView());
            // The path is still missing because no resource records it yet.
            Assert.Single(await access.GetMissingUrls());
            // In learning mode the request passes and records the path under the current view.
            Assert.NotEqual(HttpStatusCode.Unauthorized, (await learning.CreateClient().GetAsync("/api/samples/5")).StatusCode);
            Assert.Empty(await access.GetMissingUrls());
        }
        // The recorded resource stays in the database after the learning host is gone and belongs
        // to the "samples" view.
        Assert.Equal("samples", await factory.Data(db => db.Resources.Select(r => db.Views.Single(v => v.id_view == r.id_view).code).SingleAsync()));
        // Setting an unknown view code reports not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAccessService>(s => { s.SetCurrentView("x"); return Task.CompletedTask; }));

        var client = factory.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/samples/5")).StatusCode);
        // Logs the user in and sends a GET with that user's bearer token.
        async Task<HttpStatusCode> As(string username, string path = "/api/samples/5")
        {
            var token = (await Login(s => s.Login(new LoginViewModel { username = username, password = Password }))).token;
            var request = new HttpRequestMessage(HttpMethod.Get, path) { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };
            return (await client.SendAsync(request)).StatusCode;
        }
        // "Not unauthorized" is the check because no controller answers the path.
        Assert.NotEqual(HttpStatusCode.Unauthorized, await As("gate"));
        Assert.Equal(HttpStatusCode.Unauthorized, await As("outsider"));
        // The stored pattern covers the whole path: a longer path under it is another endpoint.
        Assert.Equal(HttpStatusCode.Unauthorized, await As("gate", "/api/samples/5/results"));
        // The login path is reachable without a token.
        Assert.NotEqual(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/users/login")).StatusCode);
    }

    [Fact]
    public async Task Logs_KeepRequestsAndListThemFiltered()
    {
        var id = await MakeUser("logger");
        var token = (await Login(s => s.Login(new LoginViewModel { username = "logger", password = Password }))).token;
        // Logs a login request whose body holds the password, with a bearer token.
        await factory.Call<ILogService>(s => s.Write(Context(token, "/api/users/login", "POST", 200), "{\"username\":\"logger\",\"password\":\"secret-1\"}"));
        await factory.Call<ILogService>(s => s.Write(Context(null, "/api/users/login/", "POST", 200), "{\"username\":\"logger\",\"password\":\"secret-2\"}"));
        // A 404 request with a forged token.
        await factory.Call<ILogService>(s => s.Write(Context("forged.token.value", "/api/areas", "GET", 404), null));
        await factory.Call<ILogService>(s => s.Write(Context(null, "/api/areas/3", "DELETE", 200), null));

        // With a page size of 2 there are 4 records, 2 results on this page and a next page of 2.
        var all = await factory.Call<ILogService, Kernel.Domain.DTO.PageResult<LogViewModel>>(s => s.List(new IPaginationUtility { EnablePagination = true, Size = 2 }, new LogFilter()));
        Assert.Equal((4, 2, 2), (all.total_records, all.result_count, all.next_page));
        // The last request written comes first.
        Assert.Equal("/api/areas/3", all.results[0].url);
        // The user filter takes user ids as strings; only the request with a valid token is
        // attributed to the user.
        var mine = await factory.Call<ILogService, Kernel.Domain.DTO.PageResult<LogViewModel>>(s => s.List(new IPaginationUtility(), new LogFilter { ids_users = new() { id.ToString() } }));
        Assert.Equal("LOGGER", Assert.Single(mine.results).username);
        // The logged password is masked.
        Assert.DoesNotContain(Password, mine.results[0].payload);
        var slash = await factory.Call<ILogService, Kernel.Domain.DTO.PageResult<LogViewModel>>(s => s.List(new IPaginationUtility(), new LogFilter { url = "login/" }));
        Assert.DoesNotContain("secret-2", Assert.Single(slash.results).payload); // a trailing slash is masked too
        // "NULL" selects requests with no user; the URL, method and status filters do not depend
        // on case, and the forged token counts as no user, shown as "Anonimo".
        var anonymous = await factory.Call<ILogService, Kernel.Domain.DTO.PageResult<LogViewModel>>(s => s.List(new IPaginationUtility(), new LogFilter { ids_users = new() { "NULL" }, url = "AREAS", method = "get", status_code = 404 }));
        Assert.Equal("Anonimo", Assert.Single(anonymous.results).username);
        // A start date of tomorrow matches nothing.
        var none = await factory.Call<ILogService, Kernel.Domain.DTO.PageResult<LogViewModel>>(s => s.List(new IPaginationUtility(), new LogFilter { from = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") }));
        Assert.Equal(0, none.total_records);
    }

    private Task<Kernel.Domain.DTO.Configuration.Companies.LoginResultModel> Login(Func<IUserService, Task<Kernel.Domain.DTO.Configuration.Companies.LoginResultModel>> call)
        => factory.Call(call);

    /// <summary>
    /// A refresh request that carries the token as a bearer header.
    /// </summary>
    private static HttpRequest Request(string token) => Context(token, "/api/users/refresh", "POST", 200).Request;

    /// <summary>
    /// A null token leaves the request with no Authorization header.
    /// </summary>
    private static HttpContext Context(string token, string path, string method, int status)
    {
        var context = new DefaultHttpContext();
        context.Request.Path = path;
        context.Request.Method = method;
        context.Response.StatusCode = status;
        if (token != null)
            context.Request.Headers.Authorization = "Bearer " + token;
        return context;
    }

    /// <summary>
    /// Saves the group first so that its generated id can be given to the views, then returns the
    /// new view ids.
    /// </summary>
    private Task<List<int>> MakeViews(params string[] codes) => factory.Data(async db =>
    {
        var group = new GroupView { name = "GRUPO" };
        db.Add(group);
        await db.SaveChangesAsync();
        var views = codes.Select(c => new View { code = c, name = c.ToUpper(), id_group_view = group.id_group_view }).ToList();
        db.AddRange(views);
        await db.SaveChangesAsync();
        return views.Select(v => v.id_view).ToList();
    });

    /// <summary>A user with the password <see cref="Password"/>, with a role holding views of the given codes.</summary>
    private async Task<int> MakeUser(string username, params string[] views)
    {
        // The display name is the username in upper case.
        await factory.Call<IUserService>(s => s.Create(new CreateViewModel { username = username, password = Password, name = username.ToUpper() }));
        var id = await factory.Data(db => db.Users.Where(u => u.username == username).Select(u => u.id_user).SingleAsync());
        if (views.Length > 0)
        {
            var ids = await MakeViews(views);
            await factory.Call<IRolesService>(s => s.CreateRole(new CreateUpdateRolViewModel { name = "role " + username, ids_views = ids }));
            // Role names are stored upper-cased, so the lookup upper-cases "ROLE " + username.
            var role = await factory.Data(db => db.Roles.Where(r => r.name == "ROLE " + username.ToUpper()).Select(r => r.id_role).SingleAsync());
            await factory.Call<IUserService>(s => s.AssingRoles(new AssingRolesUserViewModel { id_user = id, ids_roles = new() { role } }));
        }
        return id;
    }

    /// <summary>
    /// Returns the same description for any document name, host or base path.
    /// </summary>
    private sealed class Api(OpenApiDocument document) : ISwaggerProvider
    {
        public OpenApiDocument GetSwagger(string documentName, string host = null, string basePath = null) => document;
    }
}
