using System.ComponentModel.DataAnnotations;

#nullable disable
namespace Kernel.Domain.DTO.Configuration.Municipality
{
    /// <summary>
    /// Vista de modelo de datos para municipios
    /// </summary>
    public class MunicipalityViewModel
    {
        /// <summary>
        /// Required cannot reject an omitted int here, because it binds as 0.
        /// </summary>
        [Required]
        public int id_municipality { get; set; }

        [Required]
        public int id_state { get; set; }

        /// <summary>
        /// Required rejects null, empty or whitespace-only names.
        /// </summary>
        [Required]
        public string name { get; set; }
    }
}
