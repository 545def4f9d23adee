using Kernel.Domain.DTO.Configuration.ResultCapture;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Sinc.Out.ExternalLaboratory.WorkOrder
{
    /// <summary>
    /// Capture of a work order as sent out: its profiles with their exams and analytes.
    /// </summary>
    public class WorkOrderCaptureModel
    {
        public int id_work_order { get; set; }
        public List<ProfileCapture> profiles { get; set; }
        public string client_signature { get; set; }
        public int id_exam_group { get; set; }
    }
}
