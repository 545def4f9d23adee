/*
 * Declares two synchronous calls: Create yields a string for a user id, and ValidateToken returns
 * whether a code holds for that user.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IAuthenticationService
    {
        string Create(int id_user);
        bool ValidateToken(string code, int id_user);
    }
}
