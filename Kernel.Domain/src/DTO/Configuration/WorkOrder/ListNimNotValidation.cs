/*
 * A work order, identified by id and nim, with its creation time and the ListTestNotValidation
 * entries for its tests.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListNimNotValidation
    {
        public int id_work_order { get; set; }
        public string nim { get; set; }
        public List<ListTestNotValidation> ListTestNotValidations { get; set; }
        public DateTime created_at { get; set; }

    }
}
