namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Work order status ids, also used for the status of a devolution row
    /// (WorkOrderDevolutions.id_status_work_order). A devolution of single items is stored with
    /// 11; the devolution of the whole order takes the next id.
    /// </summary>
    public enum EnumStatusWorkOrder
    {
        devolution_total = 12,
        cancelado = 20
    }
}
