/*
 * Declares a paged, filtered log listing and a Write call that takes the ASP.NET Core HttpContext
 * together with a body passed as a separate string.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Security.Logs;
using Kernel.Domain.Utilities;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ILogService
    {
        Task<PageResult<LogViewModel>> List(IPaginationUtility pagination, LogFilter filter);
        Task Write(HttpContext httpContext, string body);
    }
}
