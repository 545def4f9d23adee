/*
 * Splits a profile exam by commercial line, with a decimal price and three percentages: general,
 * maquila without sampling and maquila with sampling. Only id_profile_exam has a navigation, while
 * id_exam and id_profile are plain values.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ProfileExamCommercialLines
    {
        public int id_profile_exam_commercial_line { get; set; }
        public int id_commercial_line { get; set; }
        public int id_exam { get; set; }
        public int id_exam_production_cost { get; set; }
        public int id_profile { get; set; }
        public int id_profile_exam { get; set; }
        /// <summary>
        /// The percentages are float while price is decimal, so any arithmetic that mixes them
        /// needs an explicit cast.
        /// </summary>
        public float percentage { get; set; }
        public float percentageMaquilaWithoutSampling { get; set; }
        public float percentageMaquilaWithSampling { get; set; }
        public decimal price { get; set; }

        [ForeignKey("id_profile_exam")] public ProfileExam? ProfileExam { get; set; }
    }
}
