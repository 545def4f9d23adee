/*
 * Carries only the name of a new site.
 */
namespace Kernel.Domain.DTO.Configuration.Sites
{
    public class CreateViewModel
    {
        public string name { get; set; }
    }
}
