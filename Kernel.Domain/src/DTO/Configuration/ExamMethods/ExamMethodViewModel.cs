/*
 * Returns an exam method with its exam name, a firstOption flag and its machine models.
 * id_machine_models holds MachineModelViewModel objects, not ids.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class ExamMethodViewModel
    {
        public int id_exam_method { get; set; }
        public int id_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool firstOption { get; set; }
        public string name_exam { get; set; }

        public IList<MachineModelViewModel> id_machine_models { get; set; }
    }
}
