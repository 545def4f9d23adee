/*
 * Carries the exam method id returned by a create.
 */
namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class ResultCreateExamMethodViewModel
    {
        public int id_exam_method { get; set; }
    }
}
