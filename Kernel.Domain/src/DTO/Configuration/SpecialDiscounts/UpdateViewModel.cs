/*
 * Same shape as the create model plus id_special_discount, with entries typed UpdateTestViewModel
 * so that rows carry ids and delete flags.
 */
namespace Kernel.Domain.DTO.Configuration.SpecialDiscounts
{
    public class UpdateViewModel
    {
        public int id_special_discount { get; set; }
        public int id_user { get; set; }
        public float? percentage { get; set; }
        public bool percentage_global { get; set; }
        public List<UpdateTestViewModel> ExamProfileInclude { get; set; }
    }
}
