/*
 * Input for a new time entry; name carries no validation attributes.
 */
namespace Kernel.Domain.DTO.Configuration.Time
{
    public class CreateViewModel
    {
        public string name { get; set; }
    }
}
