/*
 * One printable answer option, with a flag that marks whether it was chosen.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ConsentResponsesPrintModel
    {
        public string response { get; set; }
        public bool selected { get; set; }
    }
}
