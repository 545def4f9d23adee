/*
 * Records, for one specimen by id and name, whether it is checked and whether it is forwarded.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ExamSpecimenViewModel
    {
        public bool check_specimen { get; set; }
        public int id_specimen { get; set; }
        public string specimen_name { get; set; }
        public bool check_forwarded { get; set; }
    }
    
}
