/*
 * Describes the sampling tied to one exam, holding both a single id_sampling and a samplings_id
 * list plus its items. SamplingItemView is declared here and reused by SamplingView.
 */
namespace Kernel.Domain.DTO.Configuration.Samplings
{
    public class SamplingExamViewModel
    {
        public int id_exam { get; set; }
        public int id_sampling { get; set; }
        public List<int> samplings_id { get; set; }
        public string name_sampling { get; set;}
        public List<SamplingItemView> items { get; set; }
    }

    public class SamplingItemView 
    {
        public int id_sampling_item { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// price is a string, so any arithmetic on it needs parsing first.
        /// </summary>
        public string price { get; set; }
        public int id_sampling_items_inventorys { get; set; }
    }
}
