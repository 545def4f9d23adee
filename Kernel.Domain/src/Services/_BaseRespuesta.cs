/*
 * Plain data shapes with no behaviour: UserJWT holds a set of string properties describing a user,
 * BaseRespuesta carries one such user, and Respuesta carries a single token string.
 */
namespace Kernel.Domain.Services
{
    public class BaseRespuesta
    {
        public UserJWT user { get; set; }
    }

    public class UserJWT
    {
        public string idEmpleado { get; set; }
        public string nombre { get; set; }
        public string aPaterno { get; set; }
        public string aMaterno { get; set; }
        public string idSuc { get; set; }
        public string sucursal { get; set; }
        public string razonSoc { get; set; }
        public string razonSocShort { get; set; }
        public string idRazonSocial { get; set; }
        public string idPuesto { get; set; }
        public string puesto { get; set; }
        public string privilegio { get; set; }
        /// <summary>
        /// Like the other fields, sucursalesSecundarias is a single string rather than a
        /// collection.
        /// </summary>
        public string sucursalesSecundarias { get; set; }
    }

    public class Respuesta
    {
        public string token { get; set; }
    }
}
