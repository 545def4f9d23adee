/*
 * Groups TrackingModel items under one nim; TrackingsGroupByRack keeps a list of these groups in
 * group_nim_model.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class TrackingGroupByNim
    {
        #region PROPERTIES
        public string nim { get; set; }
        public List<TrackingModel> exams { get; set; }
        #endregion
    }
}
