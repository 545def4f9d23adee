/*
 * Holds only an id_unit_conversion value.
 */
namespace Kernel.Domain.DTO.Configuration.UnitConversions
{
    public class ResultCreateUnitConversionViewModel
    {
        #region PROPERTIES
        public int id_unit_conversion { get; set; }
        #endregion
    }
}
