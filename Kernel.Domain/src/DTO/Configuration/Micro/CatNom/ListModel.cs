/*
 * A listed CatNom entry: its id_mic_nom, the create fields, and created and updated times. The
 * deleted_at time is nullable, so it may be null.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Micro.CatNom
{
    public class ListModel
    {
        public int id_mic_nom { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool estatus { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

    }
}
