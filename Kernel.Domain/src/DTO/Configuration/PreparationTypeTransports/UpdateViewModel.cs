/*
 * Carries an edit to a preparation, with the same length and range rules as CreateViewModel.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.PreparationTypeTransports
{
    public class UpdateViewModel
    {
        /// <summary>
        /// Required never fails on this int id, so 0 passes unless the handler checks for it.
        /// </summary>
        [Required]
        public int id_preparation_type_transport { get; set; }

        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "El valor  {0} debe ser mayor a {1} y menor {2}.")]
        public int id_type_transport { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 3, ErrorMessage = "El nombre debe tener más de 3 caracter y menos de 512.")]
        public string name { get; set; }

        [Required]
        [StringLength(50, MinimumLength = 1, ErrorMessage = "La breviatura debe tener más de 1 caracter y menos de 50.")]
        public string abbreviation { get; set; }
    }
}
