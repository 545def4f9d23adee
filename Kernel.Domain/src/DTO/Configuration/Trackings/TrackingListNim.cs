/*
 * One nim row in a tracking list: optional tracking id, user id, refusal and completion flags, an
 * isMic flag and enviado as text.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class TrackingListNim
    {
        #region PROPERTIES
        /// <summary>
        /// Nullable, so a nim may be listed without any tracking id.
        /// </summary>
        public int? id_tracking { get; set; }
        public string nim { get; set; }
        public int id_user { get; set; }
        public bool is_refused { get; set; }
        public string enviado { get; set; }
        public bool complete { get; set; }
        public bool completeFlebotomia { get; set; }
        public bool isMic { get; set; }
        #endregion
    }
}
