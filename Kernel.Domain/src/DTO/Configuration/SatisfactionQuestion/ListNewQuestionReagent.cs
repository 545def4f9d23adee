/*
 * One answer option for a new question, with a sub_nivel flag and a single nested
 * ListNewAlternativeQuestion object, not a list.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListNewQuestionReagent
    {
        public string reagent { get; set; }
        public int numeric_value { get; set; }
        public bool sub_nivel { get; set; }

        public ListNewAlternativeQuestion ListNewAlternativeQuestions { get; set; }
    }
}
