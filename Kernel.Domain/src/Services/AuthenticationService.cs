/*
 * Issues and checks one-time codes for each user. Create draws a random six-character code, stores
 * only its HMAC-SHA512 hash and key in the user's Authentication row, and returns the plain code
 * to the caller. ValidateToken recomputes the hash with the stored key and deletes the row on a
 * match, so a code passes only once. Create overwrites the user's existing row rather than adding
 * another.
 */
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Security;
using System.Security.Cryptography;
using System.Text;

namespace Kernel.Domain.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly DbContextKernel _context;

        /// <summary>Class builder, uses dependency injection</summary>  
        /// <param name="context"> Atributo that connects to the database </param> 
        /// <remarks>This constructor uses dependency injection </remarks>       
        public AuthenticationService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>Insert an Authentication</summary>      
        /// <param name="id_user"> Id user se logeo </param>
        public string Create(int id_user)
        {
            var query_existe = _context.Authentications.Where(a => a.id_user == id_user).FirstOrDefault();

            string code = GenerarCodigo();
            byte[] token_hash;
            byte[] token_salt;
            CreateTokenHash(code, out token_hash, out token_salt);

            Console.WriteLine(query_existe);
            if (query_existe == null)
            {
                Authentication Auth = new Authentication
                {
                    token_hash = token_hash,
                    token_salt = token_salt,
                    id_user = id_user
                };

                _context.Authentications.Add(Auth);
            }
            else {
                query_existe.token_hash = token_hash;
                query_existe.token_salt = token_salt;
            }
 
            // This one save persists either the new row or the in-place change tracked on the
            // existing entity.
            _context.SaveChanges();

            // Only the plain code leaves this method, and the database keeps just the hash, so the
            // code cannot be read back later.
            return code;
        }

        /// <summary>Validate an Authentication code</summary>      
        /// <param name="code"> Codigo autentificador </param>
        /// <param name="id_user"> Id del usuario </param>
        public bool ValidateToken(string code, int id_user) {
            var query_existe = _context.Authentications.Where(a => a.id_user == id_user).FirstOrDefault();

            if (query_existe == null)
            {
                return false;
            }

            // A wrong code returns false and keeps the row, so the same code can still be tried
            // again.
            bool validate = CheckTokenHash(code, query_existe.token_hash, query_existe.token_salt);
            if (!validate)
            {
                return false;
            }

            // Removing the row after a match makes the code single-use: a second call with it
            // finds no row and returns false.
            _context.Authentications.Remove(query_existe);

            _context.SaveChanges();

            return true;
        }

        private void CreateTokenHash(string token, out byte[] tokenHash, out byte[] tokenSalt)
        {
            // A parameterless HMACSHA512 creates a fresh random key, which is kept as the salt.
            using (var hmac = new HMACSHA512())
            {
                tokenSalt = hmac.Key;
                tokenHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(token));
            }
        }

        private string GenerarCodigo()
        {
            string letras = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
            int num_letras = letras.Length;
            char letra;
            int longitud_codigo = 6;
            string codigo_final = string.Empty;
            for (var i = 0; i < longitud_codigo; i++)
            {
                // Picks uniformly from 36 letters and digits, giving 36^6 (about 2.18 billion)
                // possible codes.
                letra = letras[RandomNumberGenerator.GetInt32(num_letras)];
                codigo_final += letra.ToString();
            }
            return codigo_final;
        }

        private bool CheckTokenHash(string token, byte[] tokenHashStored, byte[] tokenSalt)
        {
            // Keyed with the stored salt, the same code reproduces the stored hash only under the
            // key it was created with.
            using (var hmac = new HMACSHA512(tokenSalt))
            {
                var tokenHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(token));
                return tokenHashStored.SequenceEqual(tokenHash);
            }
        }
    }
}
