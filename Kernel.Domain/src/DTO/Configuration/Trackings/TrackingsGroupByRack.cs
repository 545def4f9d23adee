using Kernel.Entities.Configuration;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    /// <summary>
    /// Tracking entries grouped by rack, with the rack entity.
    /// </summary>
    public class TrackingsGroupByRack
    {
        #region PROPERTIES
        public int id_rack { get; set; }
        public Rack rackInfo { get; set; }
        public List<TrackingModel> items { get; set; }
        /// <summary>
        /// GetTrackingsFromRacks: the rack's name and its trackings grouped by nim.
        /// </summary>
        public string rack_name { get; set; }
        public List<TrackingGroupByNim> group_nim_model { get; set; }
        #endregion
    }
}
