/*
 * List of TrackingListNim rows with total_nim and total_refused counts; Required on the list fails
 * only when it is null, so an empty list passes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class TrackingViewsNim
    {
        #region PROPERTIES
        [Required]
        public List<TrackingListNim> TrackingListNim { get; set; }
        public int total_nim { get; set; }
        public int total_refused { get; set; }
        #endregion
    }
}
