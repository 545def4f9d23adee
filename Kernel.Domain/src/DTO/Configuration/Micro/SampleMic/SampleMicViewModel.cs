/*
 * A sample as listed or returned, with its id_mic_sample and name.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Domain.DTO.Configuration.Micro.SampleMic
{
    public class SampleMicViewModel
    {
        public int id_mic_sample { get; set; }
        public string name { get; set; }
    }
}
