/*
 * Stores one Log row per HTTP request and lists stored rows with filters and paging. Write
 * identifies the user from the bearer token, checking it against the configured issuer and key. It
 * masks the password in the bodies of four login routes, then saves at once. List applies each
 * filter given, counts the matches before paging, projects the page into view models and fills
 * page metadata from IPaginationUtility. ConvertToDateTime turns the date filters into bounds,
 * skipping a filter whose text does not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Security.Logs;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Microsoft.EntityFrameworkCore;
using System.Net;
using Newtonsoft.Json;
using Kernel.Domain.DTO.Security.Users;
using Kernel.Domain.DTO.Configuration.Companies;

namespace Kernel.Domain.Services
{
    public class LogService : ILogService
    {
        /// <summary>
        /// This context is shared by List and Write. Write commits through it on every call.
        /// </summary>
        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;

        public LogService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }

        /// <summary>
        /// The filters combine with AND, and any empty filter field adds no condition. The filter
        /// object itself must not be null, because its fields are read directly.
        /// </summary>
        public async Task<PageResult<LogViewModel>> List(IPaginationUtility pagination, LogFilter filter)
        {

            //Obtenemos los Logs
            IQueryable<Log> query = _context.Logs
                                       .Include(x => x.User)
                                       .OrderByDescending(l => l.id_log)
                                       .AsQueryable();

            // Ids arrive as strings. "null" in any letter case matches logs with no user, and any
            // other text goes through Convert.ToInt32, which throws if it is not numeric. For
            // example, ["3","NULL"] becomes [3, null], which keeps logs of user 3 plus anonymous
            // ones.
            if (filter.ids_users != null && filter.ids_users.Count > 0)
            {
                List<Int32?> ids_users = new List<Int32?>();
                foreach (string id in filter.ids_users)
                {
                    if (id.ToLower() == "null")
                    {
                        ids_users.Add(null);
                    }
                    else
                    {
                        ids_users.Add(Convert.ToInt32(id));
                    }
                }
                query = query.Where(l => ids_users.Contains(l.id_user));
            }

            if (!String.IsNullOrEmpty(filter.url))
            {
                // Upper-casing both sides makes this a case-insensitive substring match. For
                // example, "users" matches "/api/Users/login".
                query = query.Where(l => l.url.ToUpper().Contains(filter.url.ToUpper()));
            }

            if (!String.IsNullOrEmpty(filter.method))
            {
                query = query.Where(l => l.method.ToUpper().Contains(filter.method.ToUpper()));
            }

            if (filter.status_code != null)
            {
                // Unlike url and method, the status code must match exactly.
                query = query.Where(l => filter.status_code == l.status_code);
            }

            if (!String.IsNullOrEmpty(filter.from))
            {
                // Passing false gives midnight at the start of the given day. The comparison is
                // strict, so a row stamped exactly at that midnight is left out.
                var from = ConvertToDateTime(filter.from, "yyyy-MM-dd", false);

                if (from != null)
                {
                    query = query.Where(l => l.created_at > from);
                }

            }

            if (!String.IsNullOrEmpty(filter.to))
            {

                // The default end-of-day flag gives the last millisecond of the given day. Because
                // the comparison is strict, that final millisecond itself is excluded.
                var to = ConvertToDateTime(filter.to, "yyyy-MM-dd");

                if (to != null)
                {
                    query = query.Where(l => l.created_at < to);
                }

            }

            // The count is taken before Skip/Take, so total_records and total_pages reflect every
            // filtered row, not just the current page.
            var records_count = await query.CountAsync();


            if (pagination.EnablePagination)
            {
                query = query
                        .Skip(pagination.Skip())
                        .Take(pagination.Take());
            }

            // Rows without a user show the username "Anonimo". The timestamp becomes text with a
            // fixed 24-hour format.
            var results = await query.Select(l => new LogViewModel()
            {
                id_log = l.id_log,
                username = l.User == null ? "Anonimo" : l.User.name,
                url = l.url,
                method = l.method,
                status_code = l.status_code,
                payload = l.payload!,
                created_at = l.created_at.ToString("yyyy-MM-dd HH:mm:ss"),
            }).ToListAsync();


            var result = new PageResult<LogViewModel>
            {
                result_count = results.Count,
                results = results,

            };

            //Si se descativa el paginado reseteamos la variables

            result.next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null;
            // With paging disabled, both page links are null and the whole filtered set counts as
            // one page.
            result.prev_page = pagination.EnablePagination ? pagination.PrevPage() : null;
            result.total_pages = pagination.EnablePagination ? pagination.TotalPage(records_count) : 1;
            result.total_records = records_count;

            return result;

        }

        /// <summary>
        /// The body may be null, in which case nothing is masked and a null payload is stored.
        /// </summary>
        public async Task Write(HttpContext httpContext, string body)
        {
            int? user_id = null;

            // If the header is absent, bearer_token is empty, the Any check fails, and the request
            // is logged with no user.
            httpContext.Request.Headers.TryGetValue("Authorization", out var bearer_token);

            if (bearer_token.Any())
            {
                try
                {

                    var token = bearer_token.ElementAt(0);

                    // "Bearer " is seven characters long. The prefix check is case-sensitive, so
                    // any other casing leaves the whole header value as the token.
                    var accessToken = token.StartsWith("Bearer ") ? token.Substring(7) : token;

                    var tokenHandler = new JwtSecurityTokenHandler();

                    // The issuer value doubles as the expected audience. Lifetime is not
                    // validated, so an expired but correctly signed token still yields its user
                    // id.
                    var validations = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        ValidateIssuer = true,
                        ValidateAudience = true,
                        ValidIssuer = _config["Jwt:Issuer"],
                        ValidAudience = _config["Jwt:Issuer"],
                        ValidateLifetime = false,
                        ClockSkew = TimeSpan.FromSeconds(10),
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["Jwt:Key"]))
                    };

                    // A bad signature, issuer or audience makes ValidateToken throw. The catch
                    // below then records the request as anonymous instead of failing the write.
                    var claims =
                        tokenHandler.ValidateToken(accessToken, validations, out var _);

                    // FirstOrDefault over ints returns 0 when the name-identifier claim is
                    // missing, so such a token logs user 0, not null. A non-numeric claim value
                    // throws and ends up as null.
                    user_id = claims.Claims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                                                .Select(c => Convert.ToInt32(c.Value))
                                                .FirstOrDefault();

                }
                catch (Exception)
                {
                    user_id = null;
                }
            }

            var method = httpContext.Request.Method;
            var path = httpContext.Request.Path.ToString();
            // The status code is read at call time, so the value stored is whatever the response
            // holds when Write runs.
            var status_code = httpContext.Response.StatusCode;

            if (body != null)
            {
                // The paths are compared after lower-casing and dropping a trailing slash
                // (Request.Path carries no query string). A body that does not deserialize throws
                // here.
                if (path.ToLower().TrimEnd('/') == "/api/users/login") //Si es el login mascaramos la clave
                {
                    // Deserializing into the DTO and serializing back drops any body fields the
                    // DTO lacks, so the stored payload holds only the DTO's members.
                    var login = JsonConvert.DeserializeObject<Kernel.Domain.DTO.Security.Users.LoginViewModel>(body);
                    login.password = "********";
                    body = JsonConvert.SerializeObject(login);
                }

                // The sampling login route is parsed with its own view model before its password
                // is masked.
                if (path.ToLower().TrimEnd('/') == "/api/users/loginsampling") //Si es el login mascaramos la clave
                {
                    var login = JsonConvert.DeserializeObject<LoginSamplingViewModel>(body);
                    login.password = "********";
                    body = JsonConvert.SerializeObject(login);
                }

                if (path.ToLower().TrimEnd('/') == "/api/users/logintracking") //Si es el login mascaramos la clave
                {
                    // The tracking login route uses the Companies LoginViewModel, a different type
                    // from the Users one used for /api/users/login.
                    var login = JsonConvert.DeserializeObject<Kernel.Domain.DTO.Configuration.Companies.LoginViewModel>(body);
                    login.password = "********";
                    body = JsonConvert.SerializeObject(login);
                }

                // The company login route reuses the Users LoginViewModel.
                if (path.ToLower().TrimEnd('/') == "/api/company/login") //Si es el login mascaramos la clave
                {
                    var login = JsonConvert.DeserializeObject<Kernel.Domain.DTO.Security.Users.LoginViewModel>(body);
                    login.password = "********";
                    body = JsonConvert.SerializeObject(login);
                }

            }

            // Both timestamps take the same local clock reading, and deleted_at starts empty.
            var log = new Log
            {
                id_user = user_id,
                url = path,
                method = method,
                status_code = status_code,
                payload = body,
                created_at = DateTime.Now,
                updated_at = DateTime.Now,
                deleted_at = null
            };

            _context.Logs.Add(log);
            // Each call commits its row right away, so one request produces one database write.
            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// When set_end_day is true, the format argument is ignored and "yyyy-MM-dd" is used. The
        /// result is midnight of the next day minus 1 ms, that is, 23:59:59.999 of the given day.
        /// With false, the result is midnight at the start of the day. Any parse failure returns
        /// null.
        /// </summary>
        private DateTime? ConvertToDateTime(string date, string format, bool set_end_day = true)
        {

            try
            {

                if (set_end_day)
                {
                    var EnDate = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    return EnDate.Date.AddDays(1).AddMilliseconds(-1);
                }

                return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture).Date;
            }
            catch (Exception)
            {
                return null;
            }

        }


    }
}
