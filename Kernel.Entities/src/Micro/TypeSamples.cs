/*
 * Lookup row for a sample type with an abbreviation, a name and an integer origin.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class TypeSamples
    {
        public int id_mic_type_sample { get; set; }
        public string? abbreviation { get; set; }
        public string? name { get; set; }
        public int origin { get; set; }
    }
}
