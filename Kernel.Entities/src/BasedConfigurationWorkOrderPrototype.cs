/*
 * Entity that holds only its identifier property and no other columns.
 */
namespace Kernel.Entities.Configuration
{
    public class BasedConfigurationWorkOrderPrototype
    {
        public int id_based_configuration_work_order_prototype { get; set; }
    }
}
