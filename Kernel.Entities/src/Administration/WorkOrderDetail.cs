/*
 * Line of a work order for one classified item, carrying its tariff, priority, receiving user,
 * creation and execution dates, and integer amounts.
 */
namespace Kernel.Entities.Administration
{
    public class WorkOrderDetail
    {
        public int id_work_order_detail { get; set; }
        public int amount { get; set; }
        public bool bilateral { get; set; }
        public string? ccf { get; set; }
        public string? commentary { get; set; }
        public int copago { get; set; }
        public DateTime date_created { get; set; }
        public DateTime date_execution { get; set; }
        public int id_item_clasification { get; set; }
        public int id_tariff { get; set; }
        public int id_user_received { get; set; }
        public int id_work_order { get; set; }
        public int id_work_order_priority { get; set; }
        public int name_priority { get; set; }
        /// <summary>
        /// price and copago are int, so fractions cannot be stored here, unlike the decimal price
        /// of catalog rows such as Additional.
        /// </summary>
        public int price { get; set; }
    }
}
