/*
 * ListExamIndicationsViewModel names one exam and holds its ListIndicationsVIewModel items, each
 * of which is an id with its indication text.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListExamIndicationsViewModel
    {
        public int id_exam { get; set; }
        public string name_exam { get; set; }
        public string code { get; set; }
        public List<ListIndicationsVIewModel> ListIndications { get; set; }
    }
    public class ListIndicationsVIewModel
    {
        public int id_exam_indication { get; set; }
        public string indication { get; set; }
    }
}
