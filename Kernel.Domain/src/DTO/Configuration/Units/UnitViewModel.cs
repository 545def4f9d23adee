/*
 * Carries a unit's id, name text and abbreviation.
 */
namespace Kernel.Domain.DTO.Configuration.Units
{
    public class UnitViewModel
    {
        #region PROPERTIES
        public int id_unit { get; set; }
        public string unit { get; set; }
        public string abbreviation { get; set; }
        #endregion
    }
}
