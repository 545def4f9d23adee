/*
 * Holds a transport with an optional name, abbreviation and code and no foreign keys. None of its
 * text fields is [Required], so every one of them may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Transport : ICreate, IUpdate, ISoftDelete
    {
        public int id_transport { get; set; }
        public string? name { get; set; }
        public string? abbreviation { get; set; }

        public string? code { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
