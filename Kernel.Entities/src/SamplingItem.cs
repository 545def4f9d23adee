namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Price and inventory are whole ints, so fractional amounts cannot be stored here.
    /// </summary>
    public class SamplingItem
    {
        public int id_sampling_item { get; set; }
        public string? abbreviation { get; set; }
        public string? code { get; set; }
        public int id_external { get; set; }
        public int id_sampling_items_category { get; set; }
        public int inventory { get; set; }
        public string? name { get; set; }
        public int price { get; set; }
    }
}
