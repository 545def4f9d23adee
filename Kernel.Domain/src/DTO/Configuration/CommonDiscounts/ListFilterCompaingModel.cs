/*
 * Lightweight discount lookup with an id, a name and a code under compaing field names.
 */
namespace Kernel.Domain.DTO.Configuration.CommonDiscounts
{
    public class ListFilterCompaingModel
    {
        public int id_common_discount { get; set; }
        public string name_compaing { get; set; }
        public string code_compaing { get; set; }
    }
}
