/*
 * One line of a SpecialDiscount, naming an exam or a profile with its own optional percentage. It
 * implements ICreate and ISoftDelete but not IUpdate, and has no updated_at.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SpecialDiscountTest : ICreate, ISoftDelete
    {
        public int id_special_discount_test { get; set; }
        public int id_special_discount { get; set; }
        /// <summary>
        /// Both ids are nullable, and nothing here forces exactly one of them to be set.
        /// </summary>
        public int? id_profile { get; set; }
        public int? id_exam { get; set; }
        public float? percentage { get; set; }
        public DateTime created_at { get; set; }
        public DateTime? deleted_at { get; set; }

        //RELATIONS

        [ForeignKey("id_special_discount")]
        public SpecialDiscount SpecialDiscount { get; set; }

        [ForeignKey("id_profile")]
        public Profile Profile { get; set; }
        [ForeignKey("id_exam")]
        public Exam Exam { get; set; }
    }

}
