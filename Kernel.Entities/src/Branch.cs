/*
 * Stores a branch's contact details, address, images, responsible person and status. Each branch
 * is tied to a required commercial line and state and to an optional municipality. It also keeps a
 * process center id that has no navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lab branch. It keeps its own keys alongside keys in other systems (id_dalvetix_*, id_external).
    /// </summary>
    public class Branch: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_branch { get; set; }
        public int? id_dalvetix_branch { get; set; }
        /// <summary>
        /// [Required] on this int key never fails validation, so a value of 0 passes it; the
        /// [ForeignKey] navigation below ties the column to CommercialLine.
        /// </summary>
        [Required]
        public int id_commercial_line { get; set; }
        /// <summary>
        /// Unlike id_dalvetix_branch, this key is non-nullable, so every branch row stores a value,
        /// and that value is 0 when nothing is set.
        /// </summary>
        public int id_dalvetix_commercial_line { get; set; }
        [Required]
        public int id_state { get; set; }
        public int? id_municipality { get; set; }
        public int? id_external { get; set; }
        [Required]
        public string name { get; set; }
        public string? code { get; set; }
        [Required]
        public string number_phone { get; set; }
        [Required]
        public string email { get; set; }
        [Required]
        public string address { get; set; }
        [Required]
        public string colony { get; set; }
        public int? cp { get; set; }
        public string? url { get; set; }
        public string? logo { get; set; }
        public string? name_responsible { get; set; }
        public string? certificate { get; set; }
        public string? image_firm { get; set; }
        public bool toma { get; set; }
        public string? background_image { get; set; }
        /// <summary>
        /// status is a string here, while Brand.status is a bool.
        /// </summary>
        public string status { get; set; }
        public string? whatsapp_phone { get; set; }
        public int id_process_center { get; set; }
        public string? roleUser_responsible { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        [ForeignKey("id_commercial_line")]
        public CommercialLine CommercialLine { get; set; }
        [ForeignKey("id_state")]
        public State State { get; set; }
        [ForeignKey("id_municipality")]
        public Municipality? Municipality { get; set; }
    }
}
