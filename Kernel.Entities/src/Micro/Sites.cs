/*
 * Lookup row pairing an id_mic_site key with its name.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Sites
    {
        public int id_mic_site { get; set; }
        public string? name { get; set; }
    }
}
