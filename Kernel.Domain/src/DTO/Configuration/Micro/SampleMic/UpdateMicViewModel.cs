/*
 * Input for renaming a sample chosen by its id_mic_sample.
 */
using System.ComponentModel.DataAnnotations;


namespace Kernel.Domain.DTO.Configuration.Micro.SampleMic
{
    public class UpdateMicViewModel
    {
        public int id_mic_sample { get; set; }
        public string name { get; set; }
    }
}
