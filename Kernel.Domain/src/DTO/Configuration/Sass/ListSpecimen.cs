/*
 * Carries one bool, check_forwarded, which is false unless set.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListSpecimen
    {
        public bool check_forwarded { get; set; }

    }
}
