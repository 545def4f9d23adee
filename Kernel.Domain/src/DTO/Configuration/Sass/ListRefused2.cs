/*
 * The refusal check flag alone, without the two send flags that ListRefused carries.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListRefused2
    {
        public bool refused_check_specimen { get; set; }
    }
}
