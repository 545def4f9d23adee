/*
 * Pairs a string id_component with its text component for referenced exams.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class GetReferencedExams
    {
        public string id_component { get; set; }
        public string component { get; set; }
    }
}
