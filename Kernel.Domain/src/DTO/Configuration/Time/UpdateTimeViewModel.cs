/*
 * Update input for a time entry: id_time paired with the new name text.
 */
namespace Kernel.Domain.DTO.Configuration.Time
{
    public class UpdateTimeViewModel
    {
        #region PROPERTIES
        public int id_time { get; set; }
        public string name { get; set; }
        #endregion
    }
}
