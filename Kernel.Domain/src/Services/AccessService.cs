/*
 * Decides whether an HTTP request may proceed, in one of two modes chosen from configuration. In
 * learning mode it matches the request path against routes taken from the Swagger document. It
 * then records each newly seen method/route pair as a resource of the view currently marked
 * through SetCurrentView. Otherwise it reads the user id from the bearer token payload, finds the
 * views whose cached resources match the path, and grants access when the user holds a role linked
 * to any of them. The mode flags, the marked view and the resource cache are static, so every
 * instance and request shares them.
 */
using Castle.Core.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Swagger;
using Kernel.Domain.DTO.Security.Access;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Kernel.Entities.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Claims;

namespace Kernel.Domain.Services
{
    public class AccessService : IAccessService
    {

        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;
        private readonly ISwaggerProvider _swaggerProvider;


        //flags
        private static volatile bool _learning_mode;
        private static volatile bool _save_learning;
        /// <summary>
        /// Shared by all requests; learning-mode recording files new resources under the view whose
        /// code equals this value.
        /// </summary>
        private static volatile string currentView = "dashboard";

        /// <summary>
        /// Process-wide cache of stored resources, filled by the first constructed instance and
        /// appended to when learning mode saves a new resource; enforcement reads only this cache,
        /// so rows added to the table by other means are not picked up.
        /// </summary>
        private static volatile List<ResourceInternal> _resources = null;

        public AccessService(DbContextKernel context, IConfiguration config, ISwaggerProvider swaggerProvider)
        {
            _context = context;
            _config = config;
            // Each construction rereads both flags from configuration, so the static values follow
            // the most recently created instance.
            _learning_mode = _config["Access:LearningMode"].ToLower() == "true";
            _save_learning = _config["Access:SaveLearning"].ToLower() == "true";
            _swaggerProvider = swaggerProvider;
            if (_resources == null)
            {
                _resources = _context.Resources.Select(x => new ResourceInternal
                {
                    id_view = x.id_view,
                    url = x.url,
                    method = x.method
                }).AsNoTracking().ToList();
            }
        }

        //check the view marked as current
        public void SetCurrentView(string newCurrentView)
        {
            // Checks configuration directly rather than the static flag; outside learning mode the
            // call is reported as not found.
            if (_config["Access:LearningMode"].ToLower() != "true")
                throw new KernelNotFoundException();

            currentView = newCurrentView;
        }

        public string GetCurrentView()
        {
            if (_config["Access:LearningMode"].ToLower() != "true")
                throw new KernelNotFoundException();
            return currentView;
        }


        //check if the user/view has access for the current method
        public async Task<bool> HasAccess(HttpContext httpContext)
        {
            Uri uri = new Uri("http://x.example" + httpContext.Request.Path.ToString().ToLower());
            string currentPath = uri.GetLeftPart(UriPartial.Path).Substring(16);

            //flags
            if (currentPath.StartsWith("/swagger") || currentPath == "/api/users/login" || currentPath == "/api/users/loginsampling" || currentPath == "/api/users/logintracking" || currentPath == "/api/company/login" || currentPath.StartsWith("/api/access"))
                return true;

            if (_learning_mode)
            {
                // With saving off, learning mode allows every request without recording anything.
                if (!_save_learning)
                    return true;

                //get user/view relations from the current view and user
                var view = await _context.Views.AsNoTracking().Where(v => v.code.ToLower() == currentView).FirstOrDefaultAsync();
                // No view for the marked code refuses the request; view codes are lowercased
                // before comparing, so a currentView containing uppercase letters never matches.
                if (view == null)
                    return false;

                // Keeps the first two segments as a prefix filter, e.g. '/api/users/5' splits into
                // '', 'api', 'users', '5' and becomes '/api/users'.
                string start_url = String.Join("/", currentPath.Split("/").Take(3));

                // Only Swagger routes with that prefix and the request's HTTP method are tried.
                List<ResourceTemp> swaggerResources = GetSwaggerList().Where(x => x.url.StartsWith(start_url) && x.method == httpContext.Request.Method.ToLower()).ToList();

                string match = null;
                foreach (var swaggerResource in swaggerResources)
                {
                    // Templates carry regex for their parameters, so anchoring makes
                    // '/api/users/[A-Za-z0-9\.]+' match '/api/users/5' but not
                    // '/api/users/5/roles'; the first matching template wins.
                    Regex rx = new Regex("^" + swaggerResource.url + "$", RegexOptions.IgnoreCase);

                    if (rx.IsMatch(currentPath))
                    {
                        match = swaggerResource.url;
                        break;
                    }
                }
                // A path with no Swagger route is refused rather than recorded.
                if (match == null)
                    return false;



                // A resource is keyed by template, view and method; only an unseen combination is
                // saved.
                var founded = _context.Resources.AsNoTracking()
                    .Where(r => r.url == match && r.id_view == view.id_view && r.method == httpContext.Request.Method.ToLower()).FirstOrDefaultAsync();

                if (await founded == null)
                {
                    Resource newResource = new Resource
                    {
                        id_view = view.id_view,
                        method = httpContext.Request.Method.ToLower(),
                        url = match
                    };
                    _context.Resources.Add(newResource);
                    await _context.SaveChangesAsync();
                    // Mirrors the saved row into the static cache so enforcement sees it without
                    // reloading.
                    _resources.Add(new ResourceInternal
                    {
                        id_view = view.id_view,
                        method = httpContext.Request.Method.ToLower(),
                        url = match
                    });
                }

                return true;
            }
            else
            {
                //take the acces token 
                StringValues header_value;

                httpContext.Request.Headers.TryGetValue("Authorization", out header_value);

                // A request without an Authorization header is refused.
                if (!header_value.Any())
                    return false;

                // Only the token's payload is read: the part after the first dot is
                // base64url-decoded and parsed as JSON, and its Identifier becomes the user id.
                // Any failure here or in the queries below, such as a token without a dot or a
                // non-numeric id, yields false.
                try
                {
                    //get user data
                    string token = header_value.ElementAt(0);
                    var jwt = token.StartsWith("Bearer ")
                        ? token.Substring(7)
                        : token;

                    var JWToken = JsonConvert.DeserializeObject<JTWInfo>(
                    Encoding.UTF8.GetString(
                        Microsoft.IdentityModel.Tokens.Base64UrlEncoder.DecodeBytes(
                            jwt.Split(".")[1])));

                    //take user id
                    int idUsuario = Convert.ToInt32(JWToken.Identifier);

                    //load values to need a match view
                    string start_url = String.Join("/", currentPath.Split("/").Take(3));

                    List<int> ids_views = new List<int>();
                    // Every cached resource whose template matches the path contributes its view,
                    // so a route shared by several views collects them all; an unmatched path
                    // leaves the list empty and access ends up denied.
                    foreach (var r in _resources.Where(r => r.url.StartsWith(start_url) && r.method == httpContext.Request.Method.ToLower()).ToList())
                    {
                        Regex rx = new Regex("^" + r.url + "$", RegexOptions.IgnoreCase);
                        if (rx.IsMatch(currentPath))
                        {
                            ids_views.Add(r.id_view);
                        }
                    }

                    // Roles granted any of the matched views.
                    List<int> ids_roles = await _context.RoleViews.AsNoTracking()
                        .Where(x => ids_views.Contains(x.id_view)).Select(x => x.id_role).Distinct().ToListAsync();


                    //try catch for data access
                    var access = await _context.UserRoles.AsNoTracking()
                        .Where(u => u.id_user == idUsuario && ids_roles.Contains(u.id_role)).AnyAsync();

                    // True when the user holds at least one of those roles.
                    return access;
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }

        public bool Equals(ResourceTemp x, ResourceTemp y)
        {
            return x.method == y.method && x.url == y.url;
        }

        public async Task<List<ResourceTemp>> GetMissingUrls()
        {
            // Collects method/url pairs from every view, ignoring which view owns them, and
            // subtracts them from the Swagger operations with Except.
            List<ResourceTemp> inDbResources = await _context.Resources.Select(x => new ResourceTemp { method = x.method, url = x.url }).AsNoTracking().Distinct().ToListAsync();
            return GetSwaggerList().Except(inDbResources).ToList();
        }

        public List<ResourceTemp> GetSwaggerList(string start_url = null)
        {
            // Reads the 'v1' Swagger document; a start_url limits results to lowercased paths with
            // that prefix, and access routes are always left out.
            var doc = _swaggerProvider.GetSwagger("v1", null, "/");
            List<ResourceTemp> swaggerResources = new List<ResourceTemp>();
            foreach (var path in doc.Paths)
            {
                string pathKey = path.Key.ToString().ToLower();
                if (start_url.IsNullOrEmpty() || pathKey.StartsWith(start_url))
                {
                    if (pathKey.StartsWith("/api/access"))
                        continue;

                    string[] current_elements = pathKey.Split("/");

                    // Each '{parameter}' segment becomes a character-class pattern, e.g.
                    // '/api/users/{id}' turns into '/api/users/[A-Za-z0-9\.]+', the form stored as
                    // a resource url and matched in HasAccess.
                    for (int i = 0; i < current_elements.Length; i++)
                    {
                        if (current_elements[i].StartsWith("{"))
                            current_elements[i] = @"[A-Za-z0-9\.]+";
                    }
                    string current_url = String.Join("/", current_elements);

                    // One entry per HTTP operation on the path, with the method lowercased to
                    // compare with request methods.
                    foreach (var operation in path.Value.Operations)
                    {
                        swaggerResources.Add(new ResourceTemp
                        {
                            method = operation.Key.ToString().ToLower(),
                            url = current_url
                        });
                    }
                }
            }
            return swaggerResources;
        }
    }
}
