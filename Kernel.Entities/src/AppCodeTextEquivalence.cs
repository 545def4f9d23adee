/*
 * Maps a text_from value to a text_to value for one app code. Both texts are nullable, and no
 * navigation links the row to AppCode.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class AppCodeTextEquivalence: ICreate, IUpdate, ISoftDelete
    {
        public int id_app_code_text_equivalences { get; set; }
        public int id_app_code { get; set; }
        public string? text_from { get; set; }
        public string? text_to { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
