/*
 * Holds only the id_unit of a created unit.
 */
namespace Kernel.Domain.DTO.Configuration.Units
{
    public class ResultCreateUnitViewModel
    {
        #region PROPERTIES
        public int id_unit { get; set; }
        #endregion
    }
}
