/*
 * Lists a code with its description and two flags, natural_person and moral_person. The flags are
 * separate bools, so one row may apply to both, either or neither.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class UseCfdi : ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_use_cfdi { get; set; }
        [Required]
        public string? code { get; set; }
        [Required]
        public string? description { get; set; }
        [Required]
        public bool natural_person { get; set; }
        [Required]
        public bool moral_person { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
