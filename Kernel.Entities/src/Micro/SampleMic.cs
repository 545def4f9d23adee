/*
 * Lookup row pairing an id_mic_sample key with its name.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class SampleMic
    {
        public int id_mic_sample { get; set; }
        public string? name { get; set; }
    }
}
