/*
 * Carries a transport preparation's id, name and abbreviation.
 */
namespace Kernel.Domain.DTO.Configuration.TypeTransports
{
    public class PreparationsTypeTransportViewModel
    {
        #region PROPERTIES
        public int id_preparation_type_transport { get; set; }
        public string name { get;set;}
        public string abbreviation { get; set; }
        #endregion
    }
}
