/*
 * One log entry for an exam: its status, optional user, creation time as text, optional analyte,
 * method and analyte type, and the capture text.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.ExamsLogs

{
    public class ExamLog
    {
        public int id_estatus { get; set; }
        public int? id_user { get; set; }
        public String created_at { get; set; }
        public int? id_analyte { get; set; }
        public string capture { get; set; }
        public int id_exam { get; set; }
        public int? id_exam_method { get; set; }
        public int? id_type_analyte { get; set; }
    }
}
