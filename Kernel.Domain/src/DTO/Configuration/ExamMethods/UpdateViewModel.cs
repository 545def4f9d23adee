/*
 * Updates the exam method given by id_exam_method: its exam, name, code and list of machine
 * models.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class UpdateViewModel
    {
        public int id_exam_method { get; set; }
        public int id_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public List<MachineModelViewModel> id_machine_models { get; set; }


    }
}
