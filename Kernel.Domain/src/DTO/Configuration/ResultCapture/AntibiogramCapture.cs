/*
 * Links one bacterium id and one antibiogram id under a temporary id held as an arbitrary-size
 * BigInteger.
 */
using System.Numerics;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class AntibiogramCapture
    {
        public BigInteger id_temp { get; set; }
        public int id_mic_bacterium { get; set; }
        public int id_mic_antibiogram { get; set; }
    }
}
