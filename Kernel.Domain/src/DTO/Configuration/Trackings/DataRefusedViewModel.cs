/*
 * Pairs a work order id with the id of a return reason.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class DataRefusedViewModel
    {
        #region PROPERTIES
        public int id_work_order { get; set; }
        public int id_return_reason { get; set; }
        #endregion
    }
}
