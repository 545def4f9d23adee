/*
 * Request body with nim, password and type strings, a doctor flag, and a list of ListExamPrintView
 * rows.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class NimAndPasswordSendByExam
    {
        public string nim { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public bool doctor { get; set; }
        public List<ListExamPrintView> lista_exames { get; set; }
    }
}
