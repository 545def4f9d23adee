/*
 * A use_cfdi entry: id, code and description, plus flags for whether it applies to natural persons
 * and to moral persons.
 */
namespace Kernel.Domain.DTO.Configuration.UseCfdi
{
    public class UseCfdiViewModel
    {
        #region PROPERTIES
        public int id_use_cfdi { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public bool natural_person { get; set; }
        public bool moral_person { get; set; }
        #endregion
    }
}
