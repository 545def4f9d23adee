/*
 * Declares creating a social gender, which answers an int, and listing them.
 */
using Kernel.Domain.DTO.Configuration.SocialGender;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISocialGenderService
    {
        Task<int> Create(SocialGenderView model);
        Task<List<SocialGenderList>> List();
    }
}
