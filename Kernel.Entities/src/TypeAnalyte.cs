/*
 * Defines an analyte type by a required name and an is_micro flag, the same flag name that Section
 * carries.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class TypeAnalyte : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_type_analyte { get; set; }
        [Required]
        public string? name { get; set; }
        public bool is_micro { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime ?deleted_at { get; set; }
    }
}
