/*
 * Input for creating a sample with only its name.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.SampleMic
{
    public class CreateViewModel
    {
        public string name { get; set; }
    }
}
