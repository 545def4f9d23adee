namespace Kernel.Entities.Configuration.Responses.Invoices
{
    /// <summary>
    /// Invoice status ids (Invoices.status_invoice): 0 pre-invoice, 1 stamped.
    /// </summary>
    public enum KernelStatusInvoice
    {
        PreInvoice = 0,
        Stamped = 1
    }
}
