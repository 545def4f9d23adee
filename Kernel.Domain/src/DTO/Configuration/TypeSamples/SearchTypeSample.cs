/*
 * Search item holding a component id, the component's text and an integer origin.
 */
namespace Kernel.Domain.DTO.Configuration.TypeSamples
{
    public class SearchTypeSample
    {
        #region PROPERTIES
        public int id_component { get; set; }
        public string component { get; set; }
        public int origin { get; set; }
        #endregion
    }
}
