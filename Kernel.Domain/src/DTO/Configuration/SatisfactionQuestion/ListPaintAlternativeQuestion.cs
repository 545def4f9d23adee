/*
 * An alternative question prepared for display, tied through id_satisfaction_question_reagent to
 * the reagent it belongs to, with its type, flags, comments and its own
 * ListPaintAlternativeReagent options.
 */
namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListPaintAlternativeQuestion
    {
        public int id_alternative_question { get; set; }
        public int id_satisfaction_question_reagent { get; set; }
        public string alternative_question { get; set; }
        public int type { get; set; }
        public bool required { get; set; }
        public bool visibility { get; set; }
        public string comments { get; set; }
        public List<ListPaintAlternativeReagent> ListPaintAlternativeReagents { get; set; }
    }
}
