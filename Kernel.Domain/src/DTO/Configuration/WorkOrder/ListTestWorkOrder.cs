/*
 * A test on a work order, identified by a nullable exam or profile id, with its name and code.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListTestWorkOrder
    {
        public Nullable<int> id_exam { get; set; }
        public Nullable<int> id_profile { get; set; }
        public string name_test { get; set; }
        public string code { get; set; }
    }
}
