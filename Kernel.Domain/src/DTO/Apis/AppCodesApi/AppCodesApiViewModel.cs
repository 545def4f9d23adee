
/*
 * Shapes that map instrument app codes to exams. A request lists app codes for one machine model,
 * and a response groups each app code with the names and codes of its exams.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Apis.AppCodesApi
{
    public class ListExamAppCode
    {
        public string name_exam { get; set; }
        public string code { get; set; }
    }

    public class ListExamsByAppCode
    {
        public string app_code { get; set; }
        public List<ListExamAppCode> list_exams { get; set; }
    }

    public class ListReceiveAppCode
    {
        public string app_code { get; set; }
    }

    public class ModelViewByAppCode
    {
        public List<ListReceiveAppCode> app_codes { get; set; }
        public string machine_model { get; set; }
    }
}
