namespace Kernel.Entities.Configuration
{
    public class WorkOrderTemplateBaseConfiguration
    {
        public int id_based_configuration_work_order_prototype { get; set; }
        public int id_work_order_template { get; set; }
    }
}
