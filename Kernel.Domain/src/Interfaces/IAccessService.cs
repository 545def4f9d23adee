/*
 * Contract for access checks. HasAccess decides from the HTTP context asynchronously, and the
 * current view is kept through a setter and getter pair. GetMissingUrls returns resource records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Kernel.Domain.DTO.Security.Access;

namespace Kernel.Domain.Interfaces
{
    public interface IAccessService
    {
        Task<bool> HasAccess(HttpContext httpContext);

        void SetCurrentView(string newCurrentView);

        string GetCurrentView();

        Task<List<ResourceTemp>> GetMissingUrls();
    }
}
