/*
 * Pairs one app code with one method under a non-nullable is_active flag. AnalyteAgeGenderRange
 * rows can point to it through id_app_code_method.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AppCodeMethod: ICreate, IUpdate, ISoftDelete
    {
        public int id_app_code_method { get; set; }
        public int id_app_code { get; set; }
        public int id_method { get; set; }
        public bool is_active { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// The keys are non-nullable ints, so both relationships are required, yet the navigations
        /// stay null until they are loaded.
        /// </summary>
        [ForeignKey("id_app_code")]
        public AppCode? AppCode { get; set; }
        [ForeignKey("id_method")]
        public Method? Method { get; set; }
    }
}
