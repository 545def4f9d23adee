/*
 * A work order profile in result capture, with its exams, a curve flag, and the curve list taken
 * from the Price DTOs.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ProfileCapture
    {
        public int id_work_order_profile { get; set; }
        public int id_profile { get; set; }
        public string name { get; set; }
        public bool is_curve { get; set; }
        public List<ExamCapture> exams { get; set; }
        public List<Kernel.Domain.DTO.Configuration.Price.CurveViewModel> curves { get; set; }
        public int id_exam { get; set; }
    }
}
