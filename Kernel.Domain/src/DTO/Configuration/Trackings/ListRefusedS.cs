/*
 * Flags for one refused tracking entry; the three send flags are nullable bool, so each may be
 * true, false or unset.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ListRefusedS
    {
        #region PROPERTIES
        public bool refused_check_specimen { get; set; }
        public bool? is_send1 { get; set; }
        public bool? is_send2 { get; set; }
        public bool? is_send3 { get; set; }
        public bool check_specimen { get; set; }
        #endregion
    }
}
