/*
 * Holds a single blood type text under its own key, with creation and update timestamps and an
 * optional deletion timestamp.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class BloodType: ICreate, IUpdate, ISoftDelete
    {
        public int id_blood_type { get; set; }
        public string blood_type { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
