namespace Kernel.Entities.Operation
{
    /// <summary>
    /// Cash-cut total of one currency; total is a formatted amount (es-MX "C2").
    /// </summary>
    public class WorkOrderDetailCut
    {
        public string total { get; set; }
        public string currency { get; set; }
        public string nationality { get; set; }
        public decimal exchange_rate { get; set; }
    }
}
