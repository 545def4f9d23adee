/*
 * Filter of a type text with start and end dates passed as strings.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ListSend
    {
        #region PROPERTIES
        public string type { get; set; }
        public string date_init { get; set; }
        public string date_end { get; set; }
        #endregion
    }
}
