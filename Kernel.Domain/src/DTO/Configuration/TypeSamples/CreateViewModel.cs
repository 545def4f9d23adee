/*
 * Input for a new sample type with name and abbreviation, without validation attributes.
 */
namespace Kernel.Domain.DTO.Configuration.TypeSamples
{
    public class CreateViewModel
    {
        public string name { get; set; }
        public string abbreviation { get; set; }
    }
}
