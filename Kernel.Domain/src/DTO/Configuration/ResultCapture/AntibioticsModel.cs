/*
 * One antibiotic result in an antibiogram: ids for the antibiotic and its group, plus nullable
 * antibiotic, cim and interpretacion texts.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class AntibioticsModel
    {
        public int id_mic_antibiotic { get; set; }
        public int id_mic_antibiotic_group { get; set; }
        public string? antibiotic { get; set; }
        public string? cim { get; set; }
        public string? interpretacion { get; set; }
    }
}
