/*
 * Login input. StringLength with MinimumLength 3 accepts 3 to 100 characters, so "abc" passes and
 * "ab" fails, and [Required] also rejects an empty value.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class LoginViewModel
    {
        [Required]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "El usuario debe tener más de 3 caracteres")]
        public string userName { get; set; }
        [Required]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "La contraseña debe tener mas de 3 caracteres")]
        public string password { get; set; }
    }
}
