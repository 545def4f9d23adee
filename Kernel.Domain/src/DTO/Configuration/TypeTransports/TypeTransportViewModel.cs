/*
 * Carries a transport type's id, name, abbreviation and code, the same text fields the create and
 * update inputs validate.
 */
namespace Kernel.Domain.DTO.Configuration.TypeTransports
{
    public class TypeTransportViewModel
    {
        #region PROPERTIES
        public int id_type_transport { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }
        #endregion
    }
}
