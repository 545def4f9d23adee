using System.Linq;
using System.Security.Claims;

namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Clase con las propiedades del token
    /// </summary>
    public static class ITokenUtility
    {
        /// <summary>
        /// Referencia del método para usar el token
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static int ObtenerUsuario(ClaimsPrincipal User)
        {
            int UsuarioId = 0;
            // A missing NameIdentifier claim or a non-numeric value leaves the result at 0, so 0
            // means no usable user id.
            int.TryParse(User.Claims.Where(u => u.Type == ClaimTypes.NameIdentifier).Select(u => u.Value).FirstOrDefault(), out UsuarioId);
            return UsuarioId;
        }
    }
}
