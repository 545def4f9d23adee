namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    /// <summary>
    /// An additional charge requested with a work order; amount is the quantity, charged at the
    /// additional's price.
    /// </summary>
    public class AdditionalWorkOrder
    {
        public int id_additional { get; set; }
        public double amount { get; set; }
    }
}
