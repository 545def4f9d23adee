/*
 * Resembles NimAndPasswordView without the doctor flag, and adds a list of ListExamPrintView rows
 * that is null until assigned.
 */
using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class NimAndPasswordViewByExam
    {
        public string nim { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public List<ListExamPrintView> lista_exames { get; set; }
        public bool? letter { get; set; }
    }
}
