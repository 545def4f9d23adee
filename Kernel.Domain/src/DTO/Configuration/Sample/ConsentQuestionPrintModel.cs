/*
 * Holds one consent question for printing with its responses and four bool flags, and nothing here
 * keeps is_multiple, is_single and is_free exclusive.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ConsentQuestionPrintModel
    {
        public string question {  get; set; }
        public List<ConsentResponsesPrintModel> responses {  get; set; }
        public bool is_visibility { get; set; }
        public bool is_multiple { get; set; }
        public bool is_single { get; set; }
        public bool is_free { get; set; }


    }
}
