/*
 * Links a sampling, or an item within it, to an exam or a profile. Every foreign key is nullable,
 * so any combination of them, including none, can be stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SamplingExam : ICreate, IUpdate, ISoftDelete
    {
        public int id_sampling_exam { get; set; }
        public int? id_sampling { get; set; }
        public int? id_sampling_item { get; set; }
        /// <summary>
        /// Unlike the two ids above, id_exam and id_profile have no navigation property here, so
        /// the exam or profile is loaded separately by id.
        /// </summary>
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        //RELATIONS
        [ForeignKey("id_sampling")]
        public Sampling Sampling { get; set; }
        [ForeignKey("id_sampling_item")]
        public SamplingItem SamplingItem { get; set; }
    }
}
