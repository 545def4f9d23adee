/*
 * Creates a method for an exam with its name, code and machine models. Despite their names,
 * id_machine_models and id_method hold MachineModelViewModel objects, not ids.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class CreateViewModel
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }

        public List<MachineModelViewModel> id_machine_models { get; set; }


        public MachineModelViewModel id_method { get; set; }
    }
}
