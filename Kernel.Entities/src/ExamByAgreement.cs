/*
 * Links an exam to an agreement; id_agreement is nullable, so the agreement may be unset.
 */
namespace Kernel.Entities.Configuration
{
    public class ExamByAgreement
    {
        public int id_exam_agreement { get; set; }
        public int? id_agreement { get; set; }
        public int id_exam { get; set; }
    }
}
