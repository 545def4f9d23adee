/*
 * Holds one answer to a satisfaction survey. Each answer is tied to a sample, a user and a
 * question, and can carry optional reagent and alternative ids and a free-text comment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ResponseSatisfactionSurvey : ICreate, IUpdate, ISoftDelete
    {
        public int id_response_satisfaction_survey { get; set; }
        public int id_sample { get; set; }
        public int id_user { get; set; }
        public int id_satisfaction_question { get; set; }
        /// <summary>
        /// These three ids are nullable and no navigation properties are declared, so the reagent
        /// and alternative rows are joined by id.
        /// </summary>
        public int? id_satisfaction_question_reagent { get; set; }
        public int? id_alternative_question { get; set; }
        public int? id_alternative_reagent { get; set; }
        public string? nim { get; set; }
        public string? comment { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
