/*
 * Carries a transport's id, name, abbreviation and code for display.
 */
namespace Kernel.Domain.DTO.Configuration.Transports
{
    public class TransportView
    {
        #region PROPERTIES
        public int id_transport { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }
        #endregion
    }
}
