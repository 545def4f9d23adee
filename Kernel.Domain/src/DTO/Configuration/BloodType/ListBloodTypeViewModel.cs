/*
 * A blood type stored as an id with its text label.
 */
namespace Kernel.Domain.DTO.Configuration.BloodType
{
    public class ListBloodTypeViewModel
    {
        public int id_blood_type { get; set; }

        public string blood_type { get; set; }
    }
}
