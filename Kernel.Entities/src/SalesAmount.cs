namespace Kernel.Entities.Configuration
{
    public class SalesAmount : ICreate
    {
        public int id_sales_amount { get; set; }
        /// <summary>
        /// amount is a decimal with no column type set here, unlike Metadata.total.
        /// </summary>
        public decimal amount { get; set; }
        public int id_branch { get; set; }
        public DateTime created_at { get; set; }
    }
}
