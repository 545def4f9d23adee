/*
 * One refusal check flag plus two nullable send flags that may stay unset.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListRefused
    {
        public bool refused_check_specimen { get; set; }
        public bool? is_send1 { get; set; }
        public bool? is_send2 { get; set; }
    }
    
}
