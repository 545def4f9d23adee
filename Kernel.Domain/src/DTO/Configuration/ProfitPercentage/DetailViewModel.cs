/*
 * Pairs a numeric status with a message text for profit percentage results.
 */
namespace Kernel.Domain.DTO.Configuration.ProfitPercentage
{
    public class DetailViewModel
    {
        public int estatus { get; set; }
        public string mensaje { get; set; }
    }
}
