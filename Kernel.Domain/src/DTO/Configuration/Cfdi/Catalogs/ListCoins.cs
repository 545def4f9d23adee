/*
 * Coin catalog entry with a code, a name, an integer decimals count and an optional icon.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListCoins
    {
        public int id_coin { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public int decimals { get; set; }
        public string? icon { get; set; }
    }
}
