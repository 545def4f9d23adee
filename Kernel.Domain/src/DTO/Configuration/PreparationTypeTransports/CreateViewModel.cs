/*
 * Carries a new preparation tied to a transport type, checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PreparationTypeTransports
{
    public class CreateViewModel
    {
        /// <summary>
        /// Range starting at 1 rejects 0, which is the value an omitted id binds to.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_type_transport { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre debe tener más de 3 caracter y menos de 512.")]
        public string name { get; set; }

        /// <summary>
        /// Abbreviations from 1 to 50 characters inclusive pass; 51 characters fail.
        /// </summary>
        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "La breviatura debe tener más de 1 caracter y menos de 50.")]
        public string abbreviation { get; set; }

    }
}
