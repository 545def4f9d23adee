/*
 * Pairs a precoded text type's id with its name.
 */
namespace Kernel.Domain.DTO.Configuration.TypePrecodedTexts
{
    public class TypePrecodedTextViewModel
    {
        #region PROPERTIES
        public int id_type_precoded_text { get; set; }
        public string name { get; set; }
        #endregion
    }
}
