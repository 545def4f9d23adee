/*
 * Lookup row pairing an id_mic_morphology key with its morphology text.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Morphology
    {
        public int id_mic_morphology { get; set; }
        public string? morphology { get; set; }
    }
}
