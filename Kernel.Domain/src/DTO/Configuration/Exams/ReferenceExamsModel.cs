/*
 * An exam given by id, code and name.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ReferenceExamsModel
    {
        public int id_exam { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
