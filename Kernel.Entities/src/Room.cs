/*
 * Describes a room with an optional name and code. It carries id_departament as a plain
 * non-nullable int with no navigation property, so that link is kept by value only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class Room : ICreate, IUpdate, ISoftDelete
    {
        public int id_room { get; set; }
        public int id_departament { get; set; }
        public string? name { get; set; }
        public string? code { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
