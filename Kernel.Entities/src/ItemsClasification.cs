/*
 * Item classification with a ccf code; its id is half of PrototypeWorkOrder's key.
 */
namespace Kernel.Entities.Configuration
{
    public class ItemsClasification
    {
        public int id_item_clasification { get; set; }
        public string? ccf { get; set; }
    }
}
