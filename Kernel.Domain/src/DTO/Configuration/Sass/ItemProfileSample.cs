/*
 * One work-order profile with its name and the ItemExamSample entries nested under it.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ItemProfileSample
    {
        public int id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public string name { get; set; }
        public List<ItemExamSample> exams { get; set; }
    }
}
