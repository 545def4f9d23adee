/*
 * Join row tying a Sampling to a SamplingItem. The ForeignKey attributes make its two non-nullable
 * ids the keys of both navigations.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class PackageSamplingItems
    {
        public int id_sampling { get; set; }
        public int id_sampling_items { get; set; }

        [ForeignKey("id_sampling")] public Sampling? Sampling { get; set; }
        [ForeignKey("id_sampling_items")] public SamplingItem? SamplingItem { get; set; }
    }
}
