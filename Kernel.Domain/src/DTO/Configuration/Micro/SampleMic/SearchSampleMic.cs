/*
 * Pairs an id_component with a component name and carries nothing else.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Domain.DTO.Configuration.Micro.SampleMic
{
    public class SearchSampleMic
    {
        public int id_component { get; set; }
        public string component { get; set; }
        
    }
}
