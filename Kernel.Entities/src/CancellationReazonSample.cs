/*
 * Lists cancellation reason texts. CancellationsGlobales rows point to one of them through their
 * id_return_reason key.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class CancellationReazonSample: ICreate, IUpdate, ISoftDelete
    {
        public int id_cancellation_reazon_sample { get; set; }
        public string cancellation_reazon { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
