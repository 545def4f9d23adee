/*
 * Gathers the data for a printed sample consent. It holds the work order id and the order's date
 * and hour as separate strings, patient and branch text, logo, web page, firm file and test list,
 * and the nested consent questions with their responses.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class PrintSampleConsentModel
    {
        public int id_work_order { get; set; }
        public string date_work_order { get; set; }
        public string hour_work_order { get; set; }
        public string nim {  get; set; }
        public string name_patient { get; set; }
        public string name_branch { get; set; }
        public string name_branch_logo { get; set; }
        public string page_web { get; set; }
        public string file_firm { get; set; }
        public string list_test { get; set; }
        public List<ConsentQuestionPrintModel> List_questions {  get; set; }

    }
}
