/*
 * Sample type with its id, name, abbreviation and integer origin; the update input has the same
 * fields minus origin.
 */
namespace Kernel.Domain.DTO.Configuration.TypeSamples
{
    public class TypeSamplesViewModel
    {
        #region PROPERTIES
        public int id_mic_type_sample { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public int origin { get; set; }
        #endregion
    }
}
