/*
 * User id and document name for an imaging capture.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ExamImagenologyCapture
    {
        public int? id_user { get; set; }
        public string name_document { get; set; }
    }
}
