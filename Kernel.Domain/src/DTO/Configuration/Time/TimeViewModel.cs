/*
 * Pairs a time entry's id_time with its name for display.
 */
namespace Kernel.Domain.DTO.Configuration.Time
{
    public class TimeViewModel
    {
        #region PROPERTIES
        public int id_time { get; set; }
        public string name { get; set; }
        #endregion
    }
}
