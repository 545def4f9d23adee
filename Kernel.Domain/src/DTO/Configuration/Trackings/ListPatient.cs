/*
 * Links a patient's nim and name to a work order id.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ListPatient
    {
        #region PROPERTIES
        public string nim { get; set; }
        public string name { get; set; }
        public int id_workOrder { get; set; }
        #endregion
    }
}
