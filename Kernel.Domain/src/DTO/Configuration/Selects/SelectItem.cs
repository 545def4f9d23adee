/*
 * A label and value pair for one select option, both held as strings.
 */
namespace Kernel.Domain.DTO.Configuration.Selects
{
    public class SelectItem
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
