/*
 * An analyte group given by id and name.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class GroupAnalyteViewModel
    {

        public int id_analyte_group { get; set; }
        public string name { get; set; }

    }
}
