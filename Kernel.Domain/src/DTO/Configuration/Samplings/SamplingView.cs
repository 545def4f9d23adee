/*
 * One sampling with its id, name and code and its items, reusing SamplingItemView from the exam
 * model.
 */
namespace Kernel.Domain.DTO.Configuration.Samplings
{
    public class SamplingView
    {
        public int id_sampling { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public List<SamplingItemView> items { get; set; }
    }

    
}
