/*
 * Wraps a list of TrackingModel items in a single list_trackings property.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ListTrackingFromRackModel
    {
        #region PROPERTIES
        public List<TrackingModel> list_trackings { get; set; }
        #endregion
    }
}
