/*
 * Describes one answer option for a SatisfactionQuestion: its text, an optional numeric value, a
 * sub_nivel flag, two images and the AlternativeQuestion list hanging from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SatisfactionQuestionReagent : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_satisfaction_question_reagent { get; set; }
        [Required]
        public int id_satisfaction_question { get; set; }
        [Required]
        public string reagent { get; set; }
        /// <summary>
        /// numeric_value is nullable, so an option may carry no number at all.
        /// </summary>
        public int? numeric_value { get; set; }
        [Required]
        public bool sub_nivel { get; set; }
        public string background_image { get; set; }
        public string cover_background_image { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        /// <summary>
        /// The non-nullable id_satisfaction_question makes this link mandatory, so every option
        /// must belong to an existing question.
        /// </summary>
        [ForeignKey("id_satisfaction_question")]
        public SatisfactionQuestion SatisfactionQuestion { get; set; }

        public IList<AlternativeQuestion> AlternativeQuestions { get; set; }

    }
}
