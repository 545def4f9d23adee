/*
 * Sampling data for one quoter: its ItemDiary summary, observations, three firm_ strings, a
 * sampling plan and the list of sample details.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Micro.Quoter
{
    public class DataSampling
    {
        public ItemDiary cotizacion { get; set; }
        public string observations { get; set; }
        public string firm_sampler { get; set; }
        public string firm_client { get; set; }
        public string firm_superv { get; set; }
        public string sampling_plan { get; set; }
        public List<ItemDetailSample> samples { get; set; }
    }
}
