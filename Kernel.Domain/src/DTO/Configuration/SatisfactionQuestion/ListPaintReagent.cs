/*
 * One option of a question. Besides text, value and images it can carry a list of
 * ListPaintAlternativeQuestion, which hold options of their own, so a question nests two levels
 * deep.
 */
namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListPaintReagent
    {
        public int id_satisfaction_question { get; set; }
        public int id_satisfaction_question_reagent { get; set; }
        public string reagent { get; set; }
        public int? numeric_value { get; set; }
        public bool sub_nivel { get; set; }
        public byte[]? background_image { get; set; }
        public byte[]? cover_background_image { get; set; }
        public bool selected_response { get; set; }
        public List<ListPaintAlternativeQuestion> AlternativeQuestions { get; set; }
    }
}
