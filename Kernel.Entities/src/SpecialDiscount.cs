/*
 * Records a discount code created by one user and optionally authorized by another, with a
 * percentage, status and use time. Its per-exam or per-profile lines are kept as
 * SpecialDiscountTest rows.
 */
using Kernel.Entities.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class SpecialDiscount : ICreate, IUpdate, ISoftDelete
    {
        public int id_special_discount { get; set; }
        public int id_user { get; set; }
        public string? code { get; set; }
        public float? percentage { get; set; }
        public int? id_authorized { get; set; }
        public string? status { get; set; }
        public DateTime? used_at { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }


        //RELATIONS

        public virtual List<SpecialDiscountTest> DiscountTests { get; set; }

        /// <summary>
        /// Both navigations point to User, so the explicit ForeignKey attributes tell the two
        /// relations apart. userAuthorized is optional because id_authorized is nullable.
        /// </summary>
        [ForeignKey("id_user")]
        public User userCreated { get; set; }
        [ForeignKey("id_authorized")]
        public User userAuthorized { get; set; }
    }
}
