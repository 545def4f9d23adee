/*
 * One answer option of an alternative question, with its own id, the id of the question it belongs
 * to, its text and an integer numeric_value.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListNewAlternativeReagent
    {
        public int id_alternative_reagent { get; set; }
        public int id_alternative_question { get; set; }
        public string reagent { get; set; }
        public int numeric_value { get; set; }

    }
}
