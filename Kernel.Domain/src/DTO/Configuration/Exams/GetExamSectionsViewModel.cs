/*
 * Links an exam to a section by id, with a name, code and status flag.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class GetExamSectionsViewModel
    {
        public int id_exam { get; set; }
        public int id_section { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool status { get; set; }
    }
}
