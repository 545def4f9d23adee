namespace Kernel.Entities.Enumerations.Common
{
    /// <summary>
    /// Work order status ids (WorkOrder.id_estatus_order); 20 is the cancelled order, as in
    /// GlobalConstants.IdWorkOrderCancelled.
    /// </summary>
    public enum EstatusWorkOrder
    {
        Cancelado = 20
    }
}
