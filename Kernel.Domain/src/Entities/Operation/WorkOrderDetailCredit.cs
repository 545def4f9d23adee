namespace Kernel.Entities.Operation
{
    /// <summary>
    /// Credit total of one currency; total is a formatted amount (es-MX "C2").
    /// </summary>
    public class WorkOrderDetailCredit
    {
        public string total { get; set; }
        public string currency { get; set; }
        public string nationality { get; set; }
    }
}
