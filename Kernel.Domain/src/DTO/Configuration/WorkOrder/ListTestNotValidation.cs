/*
 * A work-order exam entry carrying nullable exam and profile ids, a name and a code, and its list
 * of ListAnalitesNotValidation entries.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListTestNotValidation
    {
        public int id_work_order_exam { get; set; }
        public Nullable<int> id_exam { get; set; }
        public Nullable<int> id_profile { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public List<ListAnalitesNotValidation> ListAnalitesNotValidations { get; set; }
    }
}
