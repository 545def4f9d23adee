/*
 * Defines a survey question with its type, its required and visibility flags, and the reagents
 * that belong to it through SatisfactionQuestionReagent.id_satisfaction_question.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SatisfactionQuestion : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_satisfaction_question { get; set; }
        [Required]
        public string? question { get; set; }
        [Required]
        public int type { get; set; }
        [Required]
        public bool required { get; set; }
        [Required]
        public bool visibility { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        /// <summary>
        /// SatisfactionReaqent is the collection side of the relation whose single side is
        /// SatisfactionQuestionReagent.SatisfactionQuestion, keyed by id_satisfaction_question.
        /// </summary>
        public IList<SatisfactionQuestionReagent> SatisfactionReaqent { get; set; }
    }
}
