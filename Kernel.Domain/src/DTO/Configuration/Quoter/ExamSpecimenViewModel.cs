/*
 * Specimen option for an exam, with a flag telling whether it is checked.
 */
namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ExamSpecimenViewModel
    {
        public bool check_specimen { get; set; }
        public int id_specimen { get; set; }
        public string specimen_name { get; set; }
    }
}
