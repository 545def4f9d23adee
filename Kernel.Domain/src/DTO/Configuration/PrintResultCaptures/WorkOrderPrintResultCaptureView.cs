/*
 * Flattened view of one work order for result printing: patient identity and contact, doctor,
 * membership, status id, and creation and release dates. Dates and birthday are preformatted
 * strings, and age is an int that reads 0 when unset. The list member is a single string while
 * arrayStatus is a list of strings, and nothing here links the two.
 */
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class WorkOrderPrintResultCaptureView
    {
        public int id_patient { get; set; }
        public string nim { get; set; }
        public string password { get; set; }
        public string name_patient { get; set; }
        public string gender { get; set; }
        public int age { get; set; }
        public string birthday { get; set; }
        public string code { get; set; }
        public string phone { get; set; }
        public string name_doctor { get; set; }
        public string memberShip { get; set; }
        public int id_estatus_order { get; set; }
        public string date_creation { get; set; }
        public string date_release { get; set; }
        public string list { get; set; }
        public List<string> arrayStatus { get; set; }
        public bool status { get; set; }
    }
}
