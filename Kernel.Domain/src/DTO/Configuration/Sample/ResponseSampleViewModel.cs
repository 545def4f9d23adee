/*
 * Pairs a sample id with optional comments text.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ResponseSampleViewModel
    {
        public int id_sample { get; set; }
        public string? comments { get; set; }
    }
}
