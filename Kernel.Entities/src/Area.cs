/*
 * Stores an area's name with its own key and a non-nullable external key. The name is nullable, so
 * an area can be unnamed.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class Area: ICreate, IUpdate, ISoftDelete
    {
        public int id_area { get; set; }
        public int id_external { get; set; }
        public string? name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
