/*
 * Carries a rate type's id, name and abbreviation.
 */
namespace Kernel.Domain.DTO.Configuration.TypeRates
{
    public class TypeRateViewModel
    {
        #region PROPERTIES
        public int id_type_rate { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        #endregion
    }
}
