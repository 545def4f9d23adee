/*
 * One exam's discount order with three float percentages: the base one and the with_toma and
 * without_toma variants.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListExamDiscount
    {
         public int id_exam { get; set; }
         public int order { get; set; }
         public float percentage  { get; set; }
         public float percentage_with_toma { get; set; }
         public float percentage_without_toma  { get; set; }

    }
}
