/*
 * Places an item classification at a given order within a work order prototype configuration.
 */
namespace Kernel.Entities.Configuration
{
    public class PrototypeWorkOrder
    {
        public int id_based_configuration_work_order_prototype { get; set; }
        public int id_item_clasification { get; set; }
        public int order { get; set; }
    }
}
