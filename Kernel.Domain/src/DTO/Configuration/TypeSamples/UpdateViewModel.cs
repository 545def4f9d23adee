/*
 * Update input for a sample type by id_mic_type_sample; unlike TypeSamplesViewModel it carries no
 * origin.
 */
namespace Kernel.Domain.DTO.Configuration.TypeSamples
{
    public class UpdateViewModel
    {
        #region PROPERTIES
        public int id_mic_type_sample { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        #endregion
    }
}
